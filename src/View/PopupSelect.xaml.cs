/*
 * Shows a popup with a picker of names and closes it with the integer key of the chosen entry, or
 * with -1 when the picker loses focus without a choice. The constructor copies the dictionary into
 * two parallel lists, names for the picker and keys in the same order, so a picker index maps
 * directly to a key. Opening the popup focuses the picker, and focusing resizes the popup to fit
 * it. A selection or a loss of focus then ends the popup through CloseAsync with the result.
 */
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using JalsaLor.Maui.Resources.Translations;
using System.CodeDom;
using System.Diagnostics;
using System.Runtime.Versioning;

namespace JalsaLor.Maui.View;

[SupportedOSPlatform("windows")]
[SupportedOSPlatform("ios14.0")]
[SupportedOSPlatform("android")]
public partial class PopupSelect : Popup
{
    private Picker _picker;
    /// <summary>
    /// _idList[i] holds the key for the picker item at index i.
    /// </summary>
    private List<int> _idList;
    public PopupSelect(Dictionary<int, string> shortList)
	{
        InitializeComponent();

        try
        {
            // Width is half the window, and height allows 12 units per entry, so five entries give
            // a height of 60.
            double width = Application.Current!.Windows[0].Width / 2;
            double height = shortList.Count * 12;
            Size = new Size(width, height);
            // Outside taps cannot dismiss the popup, so it ends only through the picker handlers.
            CanBeDismissedByTappingOutsideOfPopup = false;
            Opened += OnOpen;
            Closed += OnClosed;
            if (Application.Current!.RequestedTheme == AppTheme.Light) Color = Colors.White;
            else Color = Colors.DarkSlateGray;
            Style smallStyle = new(typeof(Label));
            if (Application.Current.Resources.TryGetValue("SmallLabelBold", out var valueObj))
                smallStyle = (Style)valueObj;
            Style borderStyle = new(typeof(Border));
            if (Application.Current.Resources.TryGetValue("StandardBorder", out valueObj))
                borderStyle = (Style)valueObj;

            _picker = new Picker();
            List<string> selectList = new List<string>();
            _idList = new List<int>();
            foreach(KeyValuePair<int,string> kvp in shortList)
            {
                selectList.Add(kvp.Value);
                _idList.Add(kvp.Key);
            }
            _picker.ItemsSource = selectList;
            // No item starts selected, so the first real choice raises SelectedIndexChanged.
            _picker.SelectedIndex = -1;
            _picker.HorizontalOptions = LayoutOptions.Start;
            _picker.VerticalOptions = LayoutOptions.End;
            _picker.SelectedIndexChanged += Selected;
            _picker.Focused += Sized;
            _picker.HeightRequest = height;
            _picker.Unfocused += PickerClose;
            _picker.SizeChanged += Changed;
            var pickerStack = new VerticalStackLayout();
            pickerStack.VerticalOptions = LayoutOptions.End;
            pickerStack.HorizontalOptions = LayoutOptions.Start;
            pickerStack.Add(_picker);
            Border border = new()
            {
                Style = borderStyle,
                Padding = new Thickness(3, 3, 3, 3),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                Content = pickerStack
            };
            Content = border;
        }
        catch (Exception e)
        {
            Shell.Current.DisplayAlert(AppResources.ApplicationError, e.ToString(), AppResources.OK);
        }
    }
    private void Changed(object? sender, EventArgs e)
    {
        Debug.WriteLine("size change");
    }
    private void OnClosed(object? sender, PopupClosedEventArgs e)
    {
        Debug.WriteLine("close");
    }
    /// <summary>
    /// Losing focus without a selection returns -1 as the result.
    /// </summary>
    private async void PickerClose(object? sender, FocusEventArgs e)
    {
        await CloseAsync(-1);
    }

    /// <summary>
    /// Once the picker has focus, the popup is resized to the picker's laid-out size plus 5 units.
    /// </summary>
    private void Sized(object? sender, FocusEventArgs e)
    {
        Size = new Size(_picker.Width + 5, _picker.Height + 5);
    }

    private async void Selected(object? sender, EventArgs e)
    {

        // The chosen index is turned back into its dictionary key through the parallel list.
        await CloseAsync(_idList[_picker.SelectedIndex]);
    }

    /// <summary>
    /// Focusing the picker on open lets the user choose at once and runs Sized.
    /// </summary>
    void OnOpen(System.Object? sender, PopupOpenedEventArgs e)
    {
        _picker.Focus();
    }

    private async void OnClosed(object? sender, PopupOpenedEventArgs e)
    {
        await CloseAsync(-1);
    }
}
