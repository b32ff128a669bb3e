/*
 * Builds the event detail page in code: toolbar actions, an RSVP row of pickers and inquiry
 * buttons, and captioned sections of labels, all inside a scroll view that also listens for a
 * right swipe. Nearly every value comes from string-path bindings resolved against the page's
 * binding context, so a renamed view-model property fails only at runtime. User actions reach the
 * view model as commands, either directly from the toolbar or, for page appearance and picker
 * changes, through EventToCommandBehavior.
 */
using CommunityToolkit.Maui.Behaviors;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.ViewModel;

namespace JalsaLor.Maui.View;

public partial class EventPage : ContentPage
{
    /// <summary>
    /// The backslash escapes the colon so it prints literally, and the double space separates date
    /// from time.
    /// </summary>
    private const string DateTimeFormat = "{0:MMM dd, yyyy  h\\:mm tt}";

    /// <summary>
    /// These controls are kept in fields, unlike the local layout containers, so they stay
    /// reachable after construction.
    /// </summary>
    private ToolbarItem ToolBarDeleteItem;
    private ToolbarItem ToolBarEditItem;
    private Picker GoingPicker;
    private Label BringingPickerLabel1;
    private Label BringingPickerLabel2;
    private Picker BringingPicker;
    private ImageButton BringingInquiryButton;
    private Label CoveringPickerLabel1;
    private Label CoveringPickerLabel2;
    private Picker CoveringPicker;
    private ImageButton CoveringInquiryButton;
    private VerticalStackLayout TapToSet;
    private Label TapToSetText;
    private VerticalStackLayout RsvpForSection;
    private Picker RsvpForPicker;

    public EventPage()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        SetBinding(TitleProperty, "UnitEvent.EveTitle");
        SetValue(Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

        ToolBarDeleteItem = new ToolbarItem
        {
            Text = AppResources.Delete,
            IconImageSource = ImageSource.FromFile("deletewhite.png")
        };
        ToolBarDeleteItem.SetBinding(MenuItem.IsEnabledProperty, "IsCM");
        ToolBarDeleteItem.SetBinding(MenuItem.CommandProperty, "DeleteEventCommand");
        ToolbarItems.Add(ToolBarDeleteItem);

        ToolBarEditItem = new ToolbarItem
        {
            Text = AppResources.Edit,
            IconImageSource = ImageSource.FromFile("pencilwhite.png")
        };
        ToolBarEditItem.SetBinding(MenuItem.IsEnabledProperty, "IsCM");
        ToolBarEditItem.SetBinding(MenuItem.CommandProperty, "EditEventCommand");
        ToolbarItems.Add(ToolBarEditItem);

        var appearingBehavior = new EventToCommandBehavior { EventName = "Appearing" };
        appearingBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "AppearingCommand");
        Behaviors.Add(appearingBehavior);

        // RSVP column
        GoingPicker = new Picker { FontSize = 12 };
        AddSelectionCommand(GoingPicker, "GoingPickerSelectedItemChangedCommand", ".");

        var rsvpColumn = new VerticalStackLayout { Padding = new Thickness(0, 0, 5, 0) };
        rsvpColumn.Add(new Label
        {
            Style = FindStyle("SmallLabelBold"),
            Text = AppResources.RSVP,
            TextDecorations = TextDecorations.Underline
        });
        rsvpColumn.Add(CreateLabel("SmallLabelBold", AppResources.Going));
        rsvpColumn.Add(GoingPicker);
        rsvpColumn.Add(CreateInquiryButton("ShowRsvpCommand", "UnitEvent", "accountgroupoutlineblue.png", new Thickness(0, 10, 0, 0)));

        // Bringing column
        BringingPickerLabel1 = CreateLabel("SmallLabelBold", " ");
        BringingPickerLabel2 = CreateLabel("SmallLabelBold", AppResources.Bringing);
        BringingPickerLabel2.Padding = new Thickness(0, 0, 5, 0);
        BringingPicker = new Picker { FontSize = 12 };
        AddSelectionCommand(BringingPicker, "BringingPickerSelectedItemChangedCommand", "SelectedItem");
        BringingInquiryButton = CreateInquiryButton("ShowBringCommand", "UnitEvent", "accountgroupoutlineblue.png", new Thickness(0, 10, 0, 0));

        var bringingColumn = new VerticalStackLayout { Padding = new Thickness(0, 0, 5, 0) };
        bringingColumn.Add(BringingPickerLabel1);
        bringingColumn.Add(BringingPickerLabel2);
        bringingColumn.Add(BringingPicker);
        bringingColumn.Add(BringingInquiryButton);

        // Covering column
        CoveringPickerLabel1 = CreateLabel("SmallLabelBold", " ");
        CoveringPickerLabel2 = CreateLabel("SmallLabelBold", AppResources.Covering);
        CoveringPickerLabel2.Padding = new Thickness(0, 0, 5, 0);
        CoveringPicker = new Picker { FontSize = 12 };
        AddSelectionCommand(CoveringPicker, "CoveringPickerSelectedItemChangedCommand", "SelectedItem");
        CoveringInquiryButton = CreateInquiryButton("ShowCoveringCommand", "UnitEvent", "accountgroupoutlineblue.png", new Thickness(0, 10, 0, 0));

        var coveringColumn = new VerticalStackLayout { Padding = new Thickness(0, 0, 5, 0) };
        coveringColumn.Add(CoveringPickerLabel1);
        coveringColumn.Add(CoveringPickerLabel2);
        coveringColumn.Add(CoveringPicker);
        coveringColumn.Add(CoveringInquiryButton);

        // Tap to set hint
        TapToSetText = CreateLabel("SmallLabel", AppResources.Taptoset);
        TapToSetText.Margin = new Thickness(0, 10, 0, 0);
        TapToSetText.VerticalOptions = LayoutOptions.Center;

        var arrows = new HorizontalStackLayout();
        arrows.Add(CreateArrow("arrowleftwhite.png"));
        arrows.Add(CreateArrow("arrowleft.png"));
        arrows.Add(TapToSetText);

        TapToSet = new VerticalStackLayout();
        TapToSet.Add(CreateLabel("SmallLabelBold", " "));
        TapToSet.Add(CreateLabel("SmallLabelBold", " "));
        TapToSet.Add(arrows);

        // RSVP for member
        RsvpForPicker = new Picker
        {
            FontSize = 12,
            ItemDisplayBinding = new Binding("MemDisplayName")
        };
        RsvpForPicker.SetBinding(Picker.ItemsSourceProperty, "MemName");
        RsvpForPicker.SetBinding(Picker.SelectedItemProperty, "RsvpMemName");

        RsvpForSection = new VerticalStackLayout
        {
            Padding = new Thickness(5, 0, 0, 0),
            HorizontalOptions = LayoutOptions.End
        };
        RsvpForSection.Add(CreateLabel("SmallLabelBold", " "));
        RsvpForSection.Add(CreateLabel("SmallLabelBold", AppResources.RSVPingFor));
        RsvpForSection.Add(RsvpForPicker);

        var rsvpRow = new HorizontalStackLayout();
        rsvpRow.Add(rsvpColumn);
        rsvpRow.Add(bringingColumn);
        rsvpRow.Add(coveringColumn);
        rsvpRow.Add(TapToSet);
        rsvpRow.Add(RsvpForSection);

        var rsvpBorder = new Border
        {
            Margin = new Thickness(0),
            Padding = new Thickness(5),
            Style = FindStyle("StandardBorder"),
            Content = rsvpRow
        };

        // Dates
        var dates = new VerticalStackLayout { Spacing = 10 };
        dates.Add(CreateSection(AppResources.When, CreateBoundLabel("UnitEvent.EveWhenDateTime", DateTimeFormat)));
        dates.Add(CreateSection(AppResources.End, CreateBoundLabel("UnitEvent.EveEndDateTime", DateTimeFormat)));

        var dateRow = new HorizontalStackLayout();
        dateRow.Add(dates);

        // Last update
        var lastUpdateRow = new HorizontalStackLayout();
        lastUpdateRow.Add(CreateBoundLabel("LastUpdateTime", DateTimeFormat));
        lastUpdateRow.Add(CreateInquiryButton("ShowLastUpdateUserCommand", "UnitEvent.EveLastUpdateUser", "accountquestionoutlineblue.png", new Thickness(10, 0, 0, 0)));

        var content = new VerticalStackLayout
        {
            Padding = new Thickness(10, 0, 0, 0),
            Spacing = 10
        };
        content.Add(new VerticalStackLayout());
        content.Add(rsvpBorder);
        content.Add(CreateSection(AppResources.Title, CreateBoundLabel("UnitEvent.EveTitle")));
        content.Add(CreateSection(AppResources.Location, CreateBoundLabel("UnitEvent.EveWhere")));
        content.Add(CreateSection(AppResources.MeetAt, CreateBoundLabel("UnitEvent.EveMeetAt")));
        content.Add(CreateSection(AppResources.Description, CreateBoundLabel("UnitEvent.EveDescription")));
        content.Add(dateRow);
        content.Add(CreateSection(AppResources.Cost, CreateBoundLabel("UnitEvent.EveCost", "{0:F2}")));
        content.Add(CreateSection(AppResources.CutoffTime, CreateBoundLabel("CutoffDateTime", DateTimeFormat)));
        content.Add(CreateSection(AppResources.Reminders123,
            CreateBoundLabel("ReminderDateTime1", DateTimeFormat),
            CreateBoundLabel("ReminderDateTime2", DateTimeFormat),
            CreateBoundLabel("ReminderDateTime3", DateTimeFormat)));
        content.Add(CreateSection(AppResources.LastUpdated, lastUpdateRow));

        var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
        swipe.Swiped += OnSwiped;

        var scrollView = new ScrollView
        {
            Margin = new Thickness(0, 0, 0, 10),
            Content = content
        };
        scrollView.GestureRecognizers.Add(swipe);

        Content = scrollView;
    }

    /// <summary>
    /// Yields null when there is no current application, the key is absent or the resource isn't a
    /// Style, which leaves the control with its default look.
    /// </summary>
    private static Style FindStyle(string key) =>
        Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value)
            ? value as Style
            : null;

    private static Label CreateLabel(string styleKey, string text) =>
        new Label { Style = FindStyle(styleKey), Text = text };

    private static Label CreateBoundLabel(string path, string stringFormat = null)
    {
        var label = new Label { Style = FindStyle("MediumLabel") };
        // With a format such as {0:F2}, a bound value of 12.5 shows as 12.50.
        label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
        return label;
    }

    private static VerticalStackLayout CreateSection(string caption, params IView[] items)
    {
        var section = new VerticalStackLayout();
        section.Add(CreateLabel("SmallLabelBold", caption));
        foreach (var item in items)
        {
            section.Add(item);
        }
        return section;
    }

    private static ImageButton CreateInquiryButton(string commandPath, string parameterPath, string source, Thickness margin)
    {
        var button = new ImageButton
        {
            Style = FindStyle("LittleButton"),
            Margin = margin,
            Padding = new Thickness(0),
            Source = ImageSource.FromFile(source),
            Background = Brush.Transparent
        };
        button.SetBinding(ImageButton.CommandProperty, commandPath);
        // Each inquiry button is disabled while the view model reports busy, whatever command it
        // carries.
        button.SetBinding(VisualElement.IsEnabledProperty, "IsNotBusy");
        button.SetBinding(ImageButton.CommandParameterProperty, parameterPath);
        return button;
    }

    private static Image CreateArrow(string source) =>
        new Image
        {
            Margin = new Thickness(0, 10, 0, 0),
            Source = ImageSource.FromFile(source),
            Background = Brush.Transparent,
            Scale = 0.8
        };

    private static void AddSelectionCommand(Picker picker, string commandPath, string parameterPath)
    {
        var behavior = new EventToCommandBehavior { EventName = "SelectedIndexChanged" };
        behavior.SetBinding(EventToCommandBehavior.CommandProperty, commandPath);
        // The parameter binds to the picker itself, so "." passes the Picker and "SelectedItem"
        // passes its current item.
        behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding(parameterPath, source: picker));
        picker.Behaviors.Add(behavior);
    }
}
