/*
 * Shows a modal popup listing the supplied members with a check box for selection and a switch for
 * read-only access, and returns the checked members when it closes. The constructor copies each
 * dictionary entry into an observable collection. It then builds the whole layout in code, with
 * Save and Cancel buttons above and below the list. Two-way bindings write each row's check box
 * and switch back into its MemName object, and Save_Clicked gathers the checked ones as the
 * popup's result. Cancel, or Save with nothing checked, closes with null.
 */
using CommunityToolkit.Maui.Markup;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;
using System.Diagnostics;
using Switch = Microsoft.Maui.Controls.Switch;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace JalsaLor.Maui.View;

public partial class PopupGroupMembers : CommunityToolkit.Maui.Views.Popup
{
    /// <summary>
    /// Backs the ListView and holds the same MemName instances the caller passed in, so edits made
    /// through the bindings show up on the caller's objects.
    /// </summary>
    private System.Collections.ObjectModel.ObservableCollection<MemName> listviewMems = new System.Collections.ObjectModel.ObservableCollection<MemName>();

    /// <summary>
    /// Collects the checked members when Save is pressed and becomes the popup's result.
    /// </summary>
    private List<MemName> returnMems = new List<MemName>();

    // the switch mapper is global: its mapping is added once for the app's life
    private static bool _switchModified;

    /// <summary>
    /// Each dictionary key is the member's id, and the value is changed in place before it is
    /// listed.
    /// </summary>
    public PopupGroupMembers(Dictionary<int, MemName> shortList)
    {
        InitializeComponent();

        try
        {
            ModifySwitch();

            foreach (var item in shortList)
            {
                // For example, key 7 with MemFirst "X" and MemLast "Y" gives MemId 7 and
                // MemDisplayName "X Y". A missing last name leaves a trailing space.
                item.Value.MemId = item.Key;
                item.Value.MemDisplayName = item.Value.MemFirst + " " + item.Value.MemLast;

                listviewMems.Add(item.Value);
            }

            // Sizes the popup from the app's first window: a 1200×800 window gives a 900×600
            // popup.
            var popupWidth = Application.Current.Windows[0].Width * 0.75;
            var popupHeight = Application.Current.Windows[0].Height * 0.75;

            Size = new Size(popupWidth, popupHeight);

            // With outside taps ignored, the popup closes through the Save and Cancel buttons
            // here.
            CanBeDismissedByTappingOutsideOfPopup = false;

            if (Application.Current.RequestedTheme == AppTheme.Light)
            {
                Color = Colors.White;
            }
            else
            {
                Color = Colors.DarkSlateGray;
            }

            // Each style is looked up by resource key and falls back to an empty style of the
            // right target type when the key is absent. A resource under that key that is not a
            // Style makes the cast throw, which lands in the catch below.
            var styleMediumLabelBold = new Style(typeof(Label));

            if (Application.Current.Resources.TryGetValue("MediumLabelBold", out object mediumLabelBold))
            {
                styleMediumLabelBold = (Style)mediumLabelBold;
            }

            var styleSmallLabelBold = new Style(typeof(Label));

            if (Application.Current.Resources.TryGetValue("SmallLabelBold", out object smallLabelBold))
            {
                styleSmallLabelBold = (Style)smallLabelBold;
            }

            var styleMediumLabel = new Style(typeof(Label));

            if (Application.Current.Resources.TryGetValue("MediumLabel", out object mediumLabel))
            {
                styleMediumLabel = (Style)mediumLabel;
            }

            var styleDetailBorder = new Style(typeof(Border));

            if (Application.Current.Resources.TryGetValue("StandardBorder", out object standardBorder))
            {
                styleDetailBorder = (Style)standardBorder;
            }

            var styleImageButton = new Style(typeof(ImageButton));

            if (Application.Current.Resources.TryGetValue("LittleButton", out object littleButton))
            {
                styleImageButton = (Style)littleButton;
            }

            // Save and Cancel appear twice, at the top and bottom, so a long list need not be
            // scrolled to reach them. Both copies share the same handlers.
            ImageButton btnSave1 = new ImageButton().Style(styleImageButton).Source("contentsaveblue.png").Padding(0).BackgroundColor(Colors.Transparent).Column(0);

            btnSave1.Clicked += Save_Clicked;

            btnSave1.HorizontalOptions = LayoutOptions.Start;

            ImageButton btnCancel1 = new ImageButton().Style(styleImageButton).Source("cancelblue.png").Padding(0).BackgroundColor(Colors.Transparent).Column(2);

            btnCancel1.Clicked += Cancel_Clicked;

            btnCancel1.HorizontalOptions = LayoutOptions.End;

            ImageButton btnSave2 = new ImageButton().Style(styleImageButton).Source("contentsaveblue.png").Padding(0).BackgroundColor(Colors.Transparent).Column(0);

            btnSave2.Clicked += Save_Clicked;

            btnSave2.HorizontalOptions = LayoutOptions.Start;

            ImageButton btnCancel2 = new ImageButton().Style(styleImageButton).Source("cancelblue.png").Padding(0).BackgroundColor(Colors.Transparent).Column(2);

            btnCancel2.Clicked += Cancel_Clicked;

            btnCancel2.HorizontalOptions = LayoutOptions.End;

            // The label's own text is a literal, while its tooltip comes from the translated
            // resources.
            var lblSelect = new Label() { VerticalOptions = LayoutOptions.Center, Text = "Select" };
            ToolTipProperties.SetText(lblSelect, AppResources.Select);

            var imgReadonly = new Image();
            // The same image file is used for both light and dark themes.
            imgReadonly.SetAppTheme<FileImageSource>(Image.SourceProperty, "penciloffoutline.png", "penciloffoutline.png");
            imgReadonly.BackgroundColor = Colors.Transparent;
            imgReadonly.Scale = 0.8;
            ToolTipProperties.SetText(imgReadonly, AppResources.ReadOnly);

            var outerScroll = new ScrollView()
            {
                Content = new Border()
                {
                    Style = styleDetailBorder,
                    Padding = new Microsoft.Maui.Thickness(3, 3, 3, 3),
                    WidthRequest = popupWidth,
                    Content = new VerticalStackLayout
                    {
                        new Grid
                        {
                            // The width is the popup width minus the border's 3-unit padding on
                            // each side. The star-auto-star columns keep the instruction text
                            // centred between the two buttons.
                            VerticalOptions = LayoutOptions.Center,
                            ColumnSpacing = 0,
                            RowSpacing = 0,
                            WidthRequest = popupWidth - 6,
                            RowDefinitions = Rows.Define(Auto),
                            ColumnDefinitions = Columns.Define(Star, Auto, Star),
                            Children = { btnSave1, new VerticalStackLayout { new Label { Text = AppResources.SelectOneOrMore }.Style(styleSmallLabelBold).CenterHorizontal(), new Label { Text = AppResources.AlsoSelectReadonly }.Style(styleSmallLabelBold).CenterHorizontal(), new Label { Text = AppResources.ThenClickSaveOr }.Style(styleSmallLabelBold).CenterHorizontal() }.Column(1), btnCancel1 }
                        },

                        new StackLayout {Padding = new Microsoft.Maui.Thickness(0,0), Orientation = StackOrientation.Horizontal, Children = { lblSelect, imgReadonly } },
                        new ListView { ItemsSource = listviewMems, ItemTemplate = new DataTemplate(() =>
                {
                    // Runs once for each row the ListView creates, binding the row's controls to
                    // that row's MemName.
                    var mem = new Label() { VerticalOptions = LayoutOptions.Center };
                    mem.SetBinding(Label.TextProperty, nameof(MemName.MemDisplayName));

                    var chkSelected = new CheckBox();
                    // Two-way binding is what lets Save_Clicked read MemSelected without any other
                    // event wiring.
                    chkSelected.SetBinding(CheckBox.IsCheckedProperty, nameof(MemName.MemSelected), BindingMode.TwoWay);
                    chkSelected.Scale = 0.8;

                    var switchReadonly = new Switch();

                    // The thumb colour is applied only when a "Primary" resource exists. It is
                    // cast directly to a Color.
                    if (Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue("Primary", out object primaryThumbColor))
                    {
                        switchReadonly.ThumbColor = (Microsoft.Maui.Graphics.Color)primaryThumbColor;
                    }

                    switchReadonly.Scale = 0.8;
                    // The read-only flag is stored on the same object, so the selected members
                    // come back carrying their MemReadonly value.
                    switchReadonly.SetBinding(Switch.IsToggledProperty, nameof(MemName.MemReadonly), BindingMode.TwoWay);

                    var member = new ViewCell
                    {
                        View = new StackLayout
                        {
                            Padding = new Microsoft.Maui.Thickness(0,0),
                            Orientation = StackOrientation.Horizontal,
                            Children = {
                                chkSelected, switchReadonly, mem
                            }
                        }
                    };

                    return member;
                })},
                        new Grid
                        {
                            VerticalOptions = LayoutOptions.Center,
                            ColumnSpacing = 0,
                            RowSpacing = 0,
                            WidthRequest = popupWidth - 6,
                            RowDefinitions = Rows.Define(Auto),
                            ColumnDefinitions = Columns.Define(Star, Auto, Star),
                            Children = { btnSave2, btnCancel2 }
                        }
                    }
                },
                Orientation = Microsoft.Maui.ScrollOrientation.Vertical,
                WidthRequest = popupWidth
            };

            // Content is assigned only after the whole tree is built. An exception earlier in the
            // constructor leaves the popup without this layout.
            Content = outerScroll;
        }
        catch (System.Exception ex)
        {
            // The alert is shown through the shell and is not awaited. The constructor still
            // returns normally.
            Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.ToString(), AppResources.OK);
        }
    }

    private void ModifySwitch()
    {
        // The static flag is shared by every instance, so only the first popup constructed appends
        // the mapping.
        if (_switchModified)
        {
            return;
        }
        // The flag is set before the append, so a failing append is not retried by later popups.
        _switchModified = true;
        Microsoft.Maui.Handlers.SwitchHandler.Mapper.AppendToMapping("Custom", (h, v) =>
        {
        });
    }

    /// <summary>
    /// Both Save buttons route here. The handler reads selection state straight from the bound
    /// collection.
    /// </summary>
    async void Save_Clicked(object sender, EventArgs e)
    {
        foreach (var item in listviewMems)
        {
            if (item.MemSelected)
            {
                // Members are added in list order, which is the order the dictionary was
                // enumerated in.
                returnMems.Add(item);
            }
        }

        // An empty selection returns null, the same result Cancel gives, so callers get either
        // null or a non-empty list.
        if (returnMems.Count < 1)
        {
            await CloseAsync(null);
            return;
        }

        await CloseAsync(returnMems);
    }

    async void Cancel_Clicked(object sender, EventArgs e)
    {
        // Closes with null and leaves any check box or switch changes on the caller's objects as
        // they are.
        await CloseAsync(null);
    }
}
