/*
 * Builds a member-selection popup entirely in code and returns the chosen member's id when it
 * closes. The constructor sizes the popup from the first application window and looks up optional
 * styles from application resources. It then fills a picker with "first last" names and keeps a
 * parallel list of dictionary keys in the same order. Save closes with the selected id or -1, and
 * cancel closes with -1. The picker is focused when the popup opens, and any error during
 * construction is shown as an alert instead of being thrown.
 */
using System.Collections.Generic;


using CommunityToolkit.Maui.Markup;

using CommunityToolkit.Maui.Views;

using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;

using static Microsoft.Maui.Controls.Button;

namespace JalsaLor.Maui.View;

public partial class PopupSelectMember : Popup
{
	/// <summary>
	/// Assigned in the constructor; OnOpen focuses it and Save_Clicked reads its selected index.
	/// </summary>
	Picker? _picker;
    /// <summary>
    /// Entry i holds the dictionary key for picker item i, so a selected index maps straight back
    /// to a member id.
    /// </summary>
    List<int> _idList;

    public PopupSelectMember(Dictionary<int, MemName> shortList)
	{
		InitializeComponent();
        try
        {
            // Half the width and three quarters of the height of the first window; for example, a
            // 1200x800 window gives a 600x600 popup.
            var pWidth = Application.Current.Windows[0].Width / 2;
            var pHeight = Application.Current.Windows[0].Height*.75;

            Size = new Size(pWidth, pHeight);

            // Tapping outside cannot dismiss the popup, so it closes only through the buttons,
            // which always pass an id or -1 to CloseAsync.
            CanBeDismissedByTappingOutsideOfPopup = false;

            Opened += OnOpen;

            if (Application.Current.RequestedTheme == AppTheme.Light)
            {
                Color = Colors.White;
            }
            else
            {
                Color = Colors.DarkSlateGray;
            }

            // Each style starts as an empty style for the right control type and is replaced only
            // when the named resource exists, so a missing resource falls back to default styling.
            Style tempStyle = new Style(typeof(Microsoft.Maui.Controls.Label));

            if (Application.Current.Resources.TryGetValue("MediumLabelBold", out var style))
            {
                tempStyle = (Microsoft.Maui.Controls.Style)style;
            }


            Style smallLabelStyle = new Style(typeof(Microsoft.Maui.Controls.Label));
            if (Application.Current.Resources.TryGetValue("SmallLabelBold", out style))
            {
                smallLabelStyle = (Microsoft.Maui.Controls.Style)style;
            }

            Style mediumLabelStyle = new Style(typeof(Microsoft.Maui.Controls.Label));
            if (Application.Current.Resources.TryGetValue("MediumLabel", out style))
            {
                mediumLabelStyle = (Microsoft.Maui.Controls.Style)style;
            }

            Style borderStyle = new Style(typeof(Microsoft.Maui.Controls.Border));
            if (Application.Current.Resources.TryGetValue("StandardBorder", out style))
            {
                borderStyle = (Microsoft.Maui.Controls.Style)style;
            }



            Style imageStyle = new Style(typeof(Microsoft.Maui.Controls.ImageButton));
            if (Application.Current.Resources.TryGetValue("LittleButton", out style))
            {
                imageStyle = (Microsoft.Maui.Controls.Style)style;
            }

            var scrollView = new ScrollView();
            // The border and scroll view use the full popup width; inner controls use pWidth - 6
            // to allow for the 3-unit padding on each side.
            var border = new Border { Style = borderStyle, Padding = new Thickness(3,3,3,3), WidthRequest=pWidth}; 
            scrollView.Content = border;

            var stackLayout = new VerticalStackLayout();
            border.Content = stackLayout;

            scrollView.Orientation = ScrollOrientation.Vertical;
            scrollView.WidthRequest = pWidth;


            // The extra hint line appears only on Windows.
            if (OperatingSystem.IsWindows())
            {
                Label hintLabel = new Label
                {
                    Text = AppResources.ClickOnTheBox,
                    Style = smallLabelStyle,
                    HorizontalOptions=LayoutOptions.Center
                };
                stackLayout.Add(hintLabel);
            }




            Label titleLabel = new Label
            {
                Text = AppResources.ChooseAMmember,
                Style = smallLabelStyle,
                HorizontalOptions = LayoutOptions.Center
            };
            if (OperatingSystem.IsWindows())
            {
                // Lowercases the first character so that, on Windows, the title reads as a
                // continuation of the hint line above it.
                titleLabel.Text = titleLabel.Text.Substring(0, 1).ToLower() + titleLabel.Text.Substring(1);
            }

			stackLayout.Add(titleLabel);

			Label titleLabel2 = new Label
			{
				Text = AppResources.ThenClickSaveOr,
				Style = smallLabelStyle,
				HorizontalOptions = LayoutOptions.Center
            };

			stackLayout.Add(titleLabel2);




            //add picker
			_picker = new Picker();
            List<string> items = new List<string>();
            _idList = new List<int>();

            // Both lists are filled in the same pass, so names and ids share an index whatever
            // order the dictionary enumerates in.
            foreach (KeyValuePair<int, MemName> mem in shortList)
            {
                items.Add(mem.Value.MemFirst + " " + mem.Value.MemLast);
                _idList.Add(mem.Key);
            }
            _picker.ItemsSource = items;
            
            // -1 means nothing is selected, which Save_Clicked handles the same way as cancel.
            _picker.SelectedIndex = -1;

			_picker.HorizontalOptions = LayoutOptions.Center;
            _picker.WidthRequest = pWidth - 6;

            stackLayout.Add(_picker);


            Grid grid = new Grid
            {
               VerticalOptions = LayoutOptions.Center,
                ColumnSpacing = 0,
                RowSpacing = 0,
                WidthRequest=pWidth-6
            };

            grid.RowDefinitions.Add(new RowDefinition {  Height = GridLength.Auto });
            // Two equal star columns: save is aligned to the start of the left column and cancel
            // to the end of the right.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            grid.VerticalOptions = LayoutOptions.Center;
            grid.WidthRequest = pWidth - 6;

            ImageButton button1 = new ImageButton() { Style = imageStyle, Padding = new Thickness(0), Source = "contentsaveblue.png", BackgroundColor = Colors.Transparent}.Column(0);
            button1.Clicked += Save_Clicked;
            button1.HorizontalOptions = LayoutOptions.Start;

            grid.Add(button1);

            ImageButton button2 = new ImageButton() { Style = imageStyle, Padding = new Thickness(0), Source = "cancelblue.png", BackgroundColor = Colors.Transparent }.Column(1);
            button2.Clicked += Cancel_Clicked;
            button2.HorizontalOptions = LayoutOptions.End;

            grid.Add(button2);

            stackLayout.Add(grid);

            this.Content = scrollView;
        }
        catch (Exception e)
        {
            // The alert is not awaited and shows the full exception text; the popup is still
            // created, possibly without content.
            _ = Shell.Current.DisplayAlert(AppResources.ApplicationError, e.ToString(), AppResources.OK);
        }


    }

    void OnOpen(object sender, EventArgs e)
    {
        _picker.Focus();
    }

    async void Save_Clicked(object sender, EventArgs e)
    {
        // Selecting index 2 returns _idList[2], the key of the third enumerated entry; with no
        // selection the result is -1, the same as cancel.
        if (_picker.SelectedIndex != -1)
        {
            await CloseAsync(_idList[_picker.SelectedIndex]);
        }
        else
        {
            await CloseAsync(-1);
        }
    }

    async void Cancel_Clicked(object sender, EventArgs e)
    {
        // -1 tells the caller that no member was chosen.
        await CloseAsync(-1);
    }
}
