using JalsaLor.Maui.ViewModel;

namespace JalsaLor.Maui.View;

public partial class MemberPage : ContentPage
{
	public MemberPage(MemberViewModel viewModel)
	{
        BindingContext = viewModel;
        InitializeComponent();
        Content = BuildContent();
	}

	private Microsoft.Maui.Controls.View BuildContent()
	{
        SetBinding(TitleProperty, "CurrentMember.PageTitleDisplayName");

        var firstEntry = new Entry();
        firstEntry.SetBinding(Entry.TextProperty, "CurrentMember.MemFirst");

        var lastEntry = new Entry();
        lastEntry.SetBinding(Entry.TextProperty, "CurrentMember.MemLast");

        var phoneEntry = new Entry();
        phoneEntry.SetBinding(Entry.TextProperty, "CurrentMember.MemPhoneEncrypted");

        var genderPicker = new Picker();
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
        lastUpdateUserButton.SetBinding(Button.CommandParameterProperty, "CurrentMember.MemLastUpdateUser");

        return new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Children =
                {
                    firstEntry,
                    lastEntry,
                    phoneEntry,
                    genderPicker,
                    positionEntry,
                    patrolEntry,
                    titleEntry,
                    emailEntry,
                    birthDatePicker,
                    gradePicker,
                    adultCheckBox,
                    chatmasterCheckBox,
                    copyInParentsCheckBox,
                    readOnlyCheckBox,
                    onModerationCheckBox,
                    familyTypePicker,
                    addFamilyButton,
                    familyRefresh,
                    addressEntry,
                    cityEntry,
                    stateEntry,
                    zipEntry,
                    lastUpdateTimeLabel,
                    lastUpdateUserButton
                }
            }
        };
	}
}
