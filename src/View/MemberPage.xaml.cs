/*
 * Code-behind for the page that views and edits one member. The constructor sets edit rights and
 * removes toolbar items the user may not use. The first OnAppearing does the setup: it snapshots
 * the member's original flags, fills the gender and grade pickers, and shows either the adult or
 * the youth sections. For an existing member it awaits the family list before reading it; for a
 * new one it first asks whether the member is an adult. Handlers delete a family link by the id
 * stored on the button and go back on a right swipe.
 */
using JalsaLor.Maui.Helpers;
using JalsaLor.Maui.ViewModel;
using JalsaLor.Models;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Model;
using Microsoft.AspNetCore.SignalR.Client;
using System.Security.Cryptography;

namespace JalsaLor.Maui.View
{
    public partial class MemberPage : ContentPage
    {
        MemberViewModel _viewModel;
        /// <summary>
        /// Used to read the signed-in member's id and adult flag when deciding what this viewer may
        /// see or change.
        /// </summary>
        Info _info;
        /// <summary>
        /// Makes the setup in OnAppearing run only on the first appearance, so returning to the
        /// page keeps the user's edits and original snapshots.
        /// </summary>
        bool _needInitial = true;

        public MemberPage(MemberViewModel viewModel, Info info)
            : this(viewModel)
		{
			_viewModel = viewModel;
            _info = info;

            // default to being able to edit
            _viewModel.CanEdit = true;
            
            _viewModel.IsCM = Shared.IsChatMaster(info);

            // Delete stays only when the item is enabled and the user is a chat master.
            if (!ToolBarDeleteItem.IsEnabled || !viewModel.IsCM)
                // Not enabled, remove button option for a nicer look.
                ToolbarItems.Remove(ToolBarDeleteItem);
            // If a page titled FamilyInformation is anywhere on the navigation stack, the
            // constructor returns here, so Save, the add-family button and CanEdit = true all stay
            // regardless of chat-master status.
            foreach (var p in Application.Current.MainPage.Navigation.NavigationStack)
            {
                if (p != null && p.Title != null && p.Title == AppResources.FamilyInformation)
                    return;
            }
            if (!ToolBarSaveItem.IsEnabled || !viewModel.IsCM)
            {
                // Not enabled, remove button option for a nicer look.
                ToolbarItems.Remove(ToolBarSaveItem);
                AddFamilyButton.IsVisible = false;
                AddFamilyButton.IsEnabled = false;
                _viewModel.CanEdit = false;
            }
        }

        protected override async void OnAppearing()
        {
            try
            {
                if (_needInitial)
                {
                    _needInitial = false;
                    // These originals are captured before any edit so later code can compare them
                    // against the changed values.
                    _viewModel.OrigMemChatmaster = _viewModel.CurrentMember.MemChatmaster;
                    _viewModel.OrigMemReadOnly = _viewModel.CurrentMember.MemReadOnly;
                    _viewModel.OrigMemOnModeration = _viewModel.CurrentMember.MemOnModeration;
                    _viewModel.OrigCopyInParents = _viewModel.CurrentMember.MemCopyInParents;
                }
                else
                {
                    return;
                }

                if (_viewModel.IsCM)
                    OnModeration.IsVisible = true;
                // Index 0 is an empty entry, so a member with no gender can be shown with nothing
                // selected.
                List<string> GenderSource1 = new List<string>();
                GenderSource1.Add("");
                GenderSource1.Add(AppResources.Female);
                GenderSource1.Add(AppResources.Male);
                GenderSource1.Add(AppResources.Other);
                GenderPicker.ItemsSource = GenderSource1;
                int selectedIndex = -1;
                if (_viewModel.CurrentMember.MemGender != null)
                {
                    // the enum's name is the key of its translated text in the list
                    selectedIndex = GenderSource1.IndexOf(AppResources.ResourceManager.GetString(_viewModel.CurrentMember.MemGenderValue.ToString(), AppResources.Culture));
                }
                // IndexOf gives -1 when the translated name is not in the list, which leaves the
                // picker with no selection.
                GenderPicker.SelectedIndex = selectedIndex;

		        selectedIndex = 0;
                List<string> GradeSource = new List<string>();
                _viewModel.SelectedGrade = "?";
		        GradeSource.Add(_viewModel.SelectedGrade);
                // Grade i lands at index i, so the index doubles as the grade: MemGrade 7 gives
                // selectedIndex 7 and SelectedGrade "7"; a grade outside 1 to 12 keeps index 0,
                // "?".
                for (int i = 1; i < 13; i++)
                {
                        GradeSource.Add(i.ToString());
                        if (_viewModel.CurrentMember.MemGrade == i)
                        {
                            selectedIndex = i;
                            _viewModel.SelectedGrade = i.ToString();
                        }
                }

                GradePicker.ItemsSource = GradeSource;
                GradePicker.SelectedIndex = selectedIndex;

                // Everything optional is hidden first, and only the sections for adults or youth
                // are turned back on below.
                YouthLeft.IsVisible = false;
                YouthRight.IsVisible = false;
                CopyInParents.IsVisible = false;
                ChatmasterCheckbox.IsVisible = false;
                AdultLeft.IsVisible = false;
                AdultRight.IsVisible = false;
                // new member workflow - might or might not display all that is to enter
                if (_viewModel.CurrentMember.MemId == 0)
                {
                    LastUpdated.IsVisible = false;
                
                    // Ask if the new member an adult
                    if (await Shell.Current.DisplayAlert(AppResources.NewMember, AppResources.AdultOrYouth, AppResources.Adult, AppResources.Youth))
                    {
                        // The checkbox is enabled just long enough to set its value, then locked
                        // so the choice made in the prompt can't be changed.
                        AdultCheckBox.IsEnabled = true;
                        AdultCheckBox.IsChecked = true;
                        AdultCheckBox.IsEnabled = false;
                        _viewModel.CurrentMember.MemAdult = true;
                        _viewModel.FamilyMembersType = AppResources.Children;
                    }
                    else
                    {
                        AdultCheckBox.IsEnabled = true;
                        AdultCheckBox.IsChecked = false;
                        AdultCheckBox.IsEnabled = false;
                        _viewModel.FamilyMembersType = AppResources.Parents;
                        // A youth's birthday starts twelve years before today rather than at the
                        // picker's default.
                        BirthDay.Date = DateTime.Today.AddYears(-12);
                    }
                

                    // not enabled for new record, remove button option for a nicer look.
                    ToolbarItems.Remove(ToolBarDeleteItem);
                }
                else
                {
                    // Awaited so FamilyMembers is read below only after GetFamily has finished.
                    await _viewModel.GetFamily();
                }

                if (_viewModel.CurrentMember.MemAdult)
                {
                    // Adults can see needChatmaster and not Patrol
                    ChatmasterCheckbox.IsVisible = true;
                    AdultLeft.IsVisible = true;
                    AdultRight.IsVisible = true;

                    Patrol.IsVisible = false;
                }
                else
                {
                    // Youth - do not have needChatmaster (does not make sense)
                    // and PhoneNumber gets a default text of must provide
                    Grid.SetColumnSpan(Position, 1);
                    YouthLeft.IsVisible = true;
                    YouthRight.IsVisible = true;
                    CopyInParents.IsVisible = true;

                    bool isMyYouth = false;
                    foreach (var m in _viewModel.FamilyMembers)
                    {
                        // The viewer counts as this youth's family when their own member id is
                        // among the youth's family members.
                        if (m.MemId == _info.MyMemberData.MyMember.MemId)
                        {
                            isMyYouth = true;
                        }
                    }

                    if (!isMyYouth)
                    {           // youth can enter, but not change parents phoneNumber
                        PhoneNumber.IsEnabled = false;
                        // OnFile is kept as is; any other text, including an empty one, is
                        // replaced by the notice that parents must provide the number.
                        if ((PhoneNumber.Text == null) ||(PhoneNumber.Text != AppResources.OnFile))
                            PhoneNumber.Text = AppResources.ParentsMustProvidePhoneNums;
                    }
                }
                _viewModel.OriginalPhoneNumber = _viewModel.CurrentMember.MemPhoneEncrypted;
                _viewModel.LastUpdateTime = _viewModel.CurrentMember.MemLastUpdateTime.ToLocalTime();
                // A youth viewer looking at a saved adult loses the contact-prevention option and
                // the adult's right-hand section.
                if (!_info.MyMemberData.MyMember.MemAdult && _viewModel.CurrentMember.MemAdult && _viewModel.CurrentMember.MemId > 0)
                {
                    PreventYouthInitiatedContact.IsVisible = false;
                    AdultRight.IsVisible = false;
                }

                InvalidateMeasure();
                base.OnAppearing();
            }
            catch (Exception ex)
            {
                // Any error during setup is shown in an alert with the full exception text instead
                // of leaving the async void method.
                await Microsoft.Maui.Controls.Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.ToString(), AppResources.OK);
            }
        }

        async void DeleteFamily(System.Object sender, System.EventArgs e)
        {
            var button = (ImageButton)sender;
            // The button's ClassId carries the member id of the family link; int.Parse throws if
            // it is not a number.
            int memId = int.Parse(button.ClassId);
            await _viewModel.DeleteFamily(memId);
        }

        async void OnSwiped(System.Object sender, Microsoft.Maui.Controls.SwipedEventArgs e)
        {
            // Only a right swipe goes back, popping this page with animation.
            if (e.Direction == Microsoft.Maui.SwipeDirection.Right)
                await Microsoft.Maui.Controls.Shell.Current.Navigation.PopAsync(true);
        }
    }
}
