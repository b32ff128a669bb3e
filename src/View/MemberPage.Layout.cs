/*
 * Builds the member page's whole view in code: controls for a member's fields, each bound by path
 * to the view model used as binding context, laid out in one scrolling column. Edit rights come
 * from bindings to the view model's CanEdit and IsCM values. Stacks for adult, youth and
 * last-update details are kept in named properties so other page code can show or hide each group
 * at once. Captions follow their control's visibility through a binding, and their style is looked
 * up first in the page's resources, then in the application's.
 */
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.ViewModel;

namespace JalsaLor.Maui.View;

public partial class MemberPage : ContentPage
{
	/// <summary>
	/// The binding context is set first and InitializeComponent runs before BuildContent, because
	/// BuildContent reads the page's Resources for the family row template that the XAML supplies;
	/// building first would make that lookup fail.
	/// </summary>
	public MemberPage(MemberViewModel viewModel)
	{
        BindingContext = viewModel;
        InitializeComponent();
        // Replaces whatever content InitializeComponent set, so the tree built here is the one
        // shown.
        Content = BuildContent();
	}

	private Microsoft.Maui.Controls.View BuildContent()
	{
        // Paths like this resolve against the BindingContext; a null CurrentMember leaves the
        // title and every CurrentMember.* control at its default rather than throwing.
        SetBinding(TitleProperty, "CurrentMember.PageTitleDisplayName");

        var firstEntry = new Entry();
        // Entry.Text, CheckBox.IsChecked, DatePicker.Date and Picker.SelectedItem bind two-way by
        // default, so edits here are written back into the view model's current member.
        firstEntry.SetBinding(Entry.TextProperty, "CurrentMember.MemFirst");

        var lastEntry = new Entry();
        lastEntry.SetBinding(Entry.TextProperty, "CurrentMember.MemLast");

        var phoneEntry = new Entry();
        phoneEntry.SetBinding(Entry.TextProperty, "CurrentMember.MemPhoneEncrypted");

        var genderPicker = new Picker();
        // Gender, grade and family type bind to properties of the view model itself, not of
        // CurrentMember.
        genderPicker.SetBinding(Picker.SelectedItemProperty, "SelectedGender");

        var positionEntry = new Entry();
        positionEntry.SetBinding(Entry.TextProperty, "CurrentMember.MemPosition");

        var patrolEntry = new Entry();
        patrolEntry.SetBinding(Entry.TextProperty, "CurrentMember.MemPatrol");

        var titleEntry = new Entry();
        titleEntry.SetBinding(Entry.TextProperty, "CurrentMember.MemTitle");

        var emailEntry = new Entry();
        emailEntry.SetBinding(Entry.TextProperty, "CurrentMember.MemEmail");

        var birthDatePicker = new DatePicker();
        birthDatePicker.SetBinding(DatePicker.DateProperty, "CurrentMember.MemBirthDate");

        var gradePicker = new Picker();
        gradePicker.SetBinding(Picker.SelectedItemProperty, "SelectedGrade");

        var adultCheckBox = new CheckBox();
        adultCheckBox.SetBinding(CheckBox.IsCheckedProperty, "CurrentMember.MemAdult");

        var chatmasterCheckBox = new CheckBox();
        chatmasterCheckBox.SetBinding(CheckBox.IsCheckedProperty, "CurrentMember.MemChatmaster");

        var copyInParentsCheckBox = new CheckBox();
        copyInParentsCheckBox.SetBinding(CheckBox.IsCheckedProperty, "CurrentMember.MemCopyInParents");

        var readOnlyCheckBox = new CheckBox();
        readOnlyCheckBox.SetBinding(CheckBox.IsCheckedProperty, "CurrentMember.MemReadOnly");

        var onModerationCheckBox = new CheckBox();
        onModerationCheckBox.SetBinding(CheckBox.IsCheckedProperty, "CurrentMember.MemOnModeration");

        var familyTypePicker = new Picker();
        familyTypePicker.SetBinding(Picker.SelectedItemProperty, "FamilyMembersType");

        var addFamilyButton = new Button();
        addFamilyButton.SetBinding(Button.CommandProperty, "AddFamilyCommand");

        var familyList = new CollectionView();
        familyList.SetBinding(ItemsView.ItemsSourceProperty, "FamilyMembers");

        // The list sits inside the RefreshView so that a pull gesture runs GetFamilyCommand.
        var familyRefresh = new RefreshView { Content = familyList };
        familyRefresh.SetBinding(RefreshView.CommandProperty, "GetFamilyCommand");

        var addressEntry = new Entry();
        addressEntry.SetBinding(Entry.TextProperty, "CurrentMember.MemAddress");

        var cityEntry = new Entry();
        cityEntry.SetBinding(Entry.TextProperty, "CurrentMember.MemCity");

        var stateEntry = new Entry();
        stateEntry.SetBinding(Entry.TextProperty, "CurrentMember.MemState");

        var zipEntry = new Entry();
        zipEntry.SetBinding(Entry.TextProperty, "CurrentMember.MemZip");

        var lastUpdateTimeLabel = new Label();
        lastUpdateTimeLabel.SetBinding(Label.TextProperty, "LastUpdateTime");

        var lastUpdateUserButton = new Button();
        lastUpdateUserButton.SetBinding(Button.CommandProperty, "ShowLastUpdateUserCommand");
        lastUpdateUserButton.SetBinding(IsEnabledProperty, "IsNotBusy");
        // The command receives the member's last-update user as its parameter.
        lastUpdateUserButton.SetBinding(Button.CommandParameterProperty, "CurrentMember.MemLastUpdateUser");
        lastUpdateUserButton.Text = AppResources.UpdatedBy;

        // What may be changed: the member's information where the page's code lets edit (CanEdit),
        // the chat master's flags by chat masters only; adult or youth is asked for a new member only
        foreach (Microsoft.Maui.Controls.View input in new Microsoft.Maui.Controls.View[]
                 {
                     firstEntry, lastEntry, phoneEntry, genderPicker, positionEntry, patrolEntry, titleEntry, emailEntry,
                     birthDatePicker, gradePicker, copyInParentsCheckBox, addressEntry, cityEntry, stateEntry, zipEntry
                 })
        {
            // The read-only, adult, chat master and moderation boxes are left out of this loop
            // because they follow their own rules below.
            input.SetBinding(IsEnabledProperty, "CanEdit");
        }
        chatmasterCheckBox.SetBinding(IsEnabledProperty, "IsCM");
        readOnlyCheckBox.SetBinding(IsEnabledProperty, "IsCM");
        onModerationCheckBox.SetBinding(IsEnabledProperty, "IsCM");
        // Its caption, tied through Caption's shownWith argument, is hidden and shown together
        // with it.
        onModerationCheckBox.IsVisible = false; // chat masters see it
        adultCheckBox.IsEnabled = false;

        // the family: parents or children, shown by the picker, each row from the XAML's template
        familyTypePicker.ItemsSource = new List<string> { AppResources.Parents, AppResources.Children };
        familyTypePicker.IsEnabled = false;
        addFamilyButton.Text = AppResources.AddFamilyLink;
        // The indexer throws if the key is missing, and the cast throws if the resource is not a
        // DataTemplate.
        familyList.ItemTemplate = (DataTemplate)Resources["FamilyMemberTemplate"];
        // IsRefreshing is two-way by default: a pull sets it to true, and the spinner stays until
        // the bound value goes back to false.
        familyRefresh.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");

        // the named views that the page's code shows, hides and locks
        PhoneNumber = phoneEntry;
        GenderPicker = genderPicker;
        Position = positionEntry;
        Patrol = patrolEntry;
        BirthDay = birthDatePicker;
        GradePicker = gradePicker;
        AdultCheckBox = adultCheckBox;
        ChatmasterCheckbox = chatmasterCheckBox;
        CopyInParents = copyInParentsCheckBox;
        OnModeration = onModerationCheckBox;
        AddFamilyButton = addFamilyButton;

        // adults: title and contact, which a youth does not see of an adult; youth: grade and birthday
        PreventYouthInitiatedContact = new VerticalStackLayout
        {
            Children =
            {
                Caption(AppResources.PreventYouthInitiatedContact),
                new CheckBox { IsEnabled = false } // the member has no such field yet
            }
        };
        // Nesting PreventYouthInitiatedContact here means that hiding AdultLeft hides it too,
        // while it can still be hidden on its own.
        AdultLeft = new VerticalStackLayout
        {
            Children =
            {
                Caption(AppResources.Title),
                    titleEntry,
                PreventYouthInitiatedContact
            }
        };
        AdultRight = new VerticalStackLayout
        {
            Children =
            {
                Caption(AppResources.Email),
                    emailEntry,
                Caption(AppResources.Address),
                    addressEntry,
                Caption(AppResources.City),
                    cityEntry,
                Caption(AppResources.State),
                    stateEntry,
                Caption(AppResources.Zip),
                    zipEntry,
            }
        };
        YouthLeft = new VerticalStackLayout
        {
            Children =
            {
                Caption(AppResources.Grade),
                    gradePicker,
            }
        };
        YouthRight = new VerticalStackLayout
        {
            Children =
            {
                Caption(AppResources.Birthday),
                    birthDatePicker,
            }
        };
        // Grouped so that the time, its caption and the updated-by button can be shown or hidden
        // as one block.
        LastUpdated = new VerticalStackLayout
        {
            Children =
            {
                Caption(AppResources.LastUpdated),
                    lastUpdateTimeLabel,
                    lastUpdateUserButton
            }
        };

        // Child order is display order: the adult and youth stacks sit between the patrol field
        // and the flag check boxes, and the family controls and last-update block close the page.
        return new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Children =
                {
                    Caption(AppResources.FirstName),
                    firstEntry,
                    Caption(AppResources.LastName),
                    lastEntry,
                    Caption(AppResources.CellPhone),
                    phoneEntry,
                    Caption(AppResources.Gender),
                    genderPicker,
                    Caption(AppResources.Position),
                    positionEntry,
                    Caption(AppResources.Patrol, patrolEntry),
                    patrolEntry,
                    AdultLeft,
                    AdultRight,
                    YouthLeft,
                    YouthRight,
                    Caption(AppResources.Adult),
                    adultCheckBox,
                    Caption(AppResources.ChatMaster, chatmasterCheckBox),
                    chatmasterCheckBox,
                    Caption(AppResources.CopyInParents, copyInParentsCheckBox),
                    copyInParentsCheckBox,
                    Caption(AppResources.ReadOnly),
                    readOnlyCheckBox,
                    Caption(AppResources.OnModeration, onModerationCheckBox),
                    onModerationCheckBox,
                    familyTypePicker,
                    addFamilyButton,
                    familyRefresh,
                    LastUpdated
                }
            }
        };
	}

    /// <summary>
    /// The caption of an entry, picker or check box; shown with it where the page's code shows and hides it
    /// </summary>
    private Label Caption(string text, VisualElement shownWith = null)
    {
        var caption = new Label { Text = text };
        // The page's own resources win, and the || short-circuits so that the application's
        // resources are searched only on a miss. The null check covers running with no current
        // application. If neither has the key, the label keeps its default style.
        if (Resources.TryGetValue("SmallLabelBold", out object style)
            || (Application.Current != null && Application.Current.Resources.TryGetValue("SmallLabelBold", out style)))
        {
            // Throws InvalidCastException if the resource found is not a Style.
            caption.Style = (Style)style;
        }
        if (shownWith != null)
        {
            // nameof(IsVisible) gives the path "IsVisible", which is read here from shownWith, not
            // from the page. For example, setting OnModeration.IsVisible to false also hides its
            // caption.
            caption.SetBinding(IsVisibleProperty, new Binding(nameof(IsVisible), source: shownWith));
        }
        return caption;
    }
}
