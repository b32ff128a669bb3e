/*
 * Builds a popup that shows rows of strings as a bordered table with a close button below it. The
 * constructor sizes a square popup from the window and takes label and border styles from the
 * application resources. It then lays each row into a grid, where the first row is a full-width
 * heading and the second an underlined subheading, and wraps everything in a vertical scroll view.
 * Any exception during construction is shown in an alert instead of being thrown.
 */
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using JalsaLor.Maui.Resources.Translations;

namespace JalsaLor.Maui.View;

public partial class PopupPage : Popup
{
    /// <summary>
    /// Each inner list is one table row and each string is one cell; rows may differ in length.
    /// </summary>
    public PopupPage(List<List<string>> popupList)
    {
        InitializeComponent();

        try
        {
            // The popup is square, with its side taken from the smaller window dimension less 20;
            // a 400 by 800 window gives a 380 by 380 popup.
            double width = Application.Current!.Windows[0].Width;
            if (Application.Current!.Windows[0].Height < width) width = Application.Current!.Windows[0].Height;
            width = width - 20;
            Size = new Size(width, width);
            if (Application.Current!.RequestedTheme == AppTheme.Light) Color = Colors.White;
            else Color = Colors.DarkSlateGray;
            

            // Each style falls back to an empty style of the matching target type when its
            // resource key is absent, so a missing resource leaves the default look.
            Style maxStyle = new(typeof(Label));
            if (Application.Current.Resources.TryGetValue("MediumLabelBold", out var valueObj))
                maxStyle = (Style)valueObj;
            Style smallStyle = new(typeof(Label));
            if (Application.Current.Resources.TryGetValue("SmallLabelBold", out valueObj))
                smallStyle = (Style)valueObj;
            Style minStyle = new(typeof(Label));
            if (Application.Current.Resources.TryGetValue("MediumLabel", out valueObj))
                minStyle = (Style)valueObj;
            Style borderStyle = new(typeof(Border));
            if (Application.Current.Resources.TryGetValue("StandardBorder", out valueObj))
                borderStyle = (Style)valueObj;
            Style buttonStyle = new(typeof(ImageButton));
            if (Application.Current.Resources.TryGetValue("LittleButton", out valueObj))
                buttonStyle = (Style)valueObj;


            // The nesting is scroll view, inner border, vertical stack, then an outer border
            // holding the grid, so a tall table scrolls and the close button follows it in the
            // stack.
            ScrollView scrollView = new();
            Border borderInner = new()
            {
                Style = borderStyle,
                Padding = new Thickness(3, 3, 3, 3),
                WidthRequest = width,
            };
            scrollView.Content = borderInner;
            scrollView.Orientation = ScrollOrientation.Vertical;
            scrollView.WidthRequest = width;
            VerticalStackLayout stackLayout = new();
            borderInner.Content = stackLayout;
            string strokeColor = "#C8C8C8";

            Border border = new()
            {
                Style = borderStyle,
                Stroke = Color.FromArgb(strokeColor),
                StrokeThickness = 1,
                WidthRequest = width
            };
            stackLayout.Add(border);

            Grid grid = new()
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                WidthRequest = width
            };
            border.Content = grid;

            int rowIndex = 0;
            int maxColInRow = 0;
            // The first pass adds one auto-height grid row per data row and finds the longest row,
            // whose length sets the column count.
            foreach (List<string> tableRow in popupList)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                if (tableRow.Count > maxColInRow) maxColInRow = tableRow.Count;
            }
            // Every column sizes to its content except the last, which takes the remaining width;
            // three columns give Auto, Auto, Star.
            for (int n = 0; n < maxColInRow; n++)
            {
                if (n < maxColInRow - 1)
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                else
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            foreach (List<string> popupTableRow in popupList)
            {
                int cellInRowIndex = 0;
                foreach (string popupCell in popupTableRow)
                {
                    // Row 0 uses the bold medium style, row 1 uses the bold small style with an
                    // underline, and each later row uses the plain medium style.
                    Style labelStyle = minStyle;
                    if (rowIndex == 0) labelStyle = maxStyle;
                    if (rowIndex == 1) labelStyle = smallStyle;
                    int colspan = 1;
                    // A row-0 cell spans maxColInRow columns from its own index, so a heading in
                    // column 0 covers the full table width.
                    if (rowIndex == 0) colspan = maxColInRow;
                    Label cellLabel = new Label()
                        .Text(popupCell)
                        .Style(labelStyle);
                    cellLabel.HorizontalOptions = LayoutOptions.Start;
                    cellLabel.VerticalOptions = LayoutOptions.Center;
                    if (rowIndex == 1) cellLabel.TextDecorations = TextDecorations.Underline;
                    // Each cell sits in its own thin rectangular border, which draws the table's
                    // grid lines.
                    Border border1 = new Border()
                        .Row(rowIndex)
                        .Column(cellInRowIndex, colspan);
                    border1.Stroke = Color.FromArgb(strokeColor);
                    border1.Margin = 0;
                    border1.StrokeThickness = 0.5;
                    border1.Padding = new Thickness(3, 3);
                    border1.HorizontalOptions = LayoutOptions.Fill;
                    border1.StrokeShape = new Microsoft.Maui.Controls.Shapes.Rectangle();
                    border1.Content = cellLabel;
                    grid.Add(border1);
                    cellInRowIndex++;
                }
                rowIndex++;
            }

            // The button goes into the stack layout rather than the grid, so it appears centred
            // below the table.
            ImageButton closeButton = new ImageButton()
                .Style(buttonStyle)
                .Row(rowIndex)
                .Padding(0)
                .Source("cancelblue.png")
                .BackgroundColor(Colors.Transparent)
                .Column(0);
            closeButton.Clicked += Button_Clicked;
            closeButton.HorizontalOptions = LayoutOptions.Center;
            stackLayout.Add(closeButton);

            Content = scrollView;
        }
        catch (Exception e)
        {
            // The user sees the full exception text; if the failure comes before Content is set,
            // the popup has no content.
            Shell.Current.DisplayAlert(AppResources.ApplicationError, e.ToString(), AppResources.OK);
        }
    }
    void Button_Clicked(System.Object sender, System.EventArgs e)
    {
        Close();
    }
}
