/*
 * Shows one unit event and lets the user set an RSVP, a need to bring and a shift to cover, either
 * for themselves or for another member chosen in a picker. The constructor binds the view model,
 * sets the chat-master flag and removes the edit and delete toolbar items unless they are enabled
 * and the user is a chat master. OnAppearing does its setup only once: it fills the going list,
 * converts event times to local time and disables the pickers once the cutoff or end has passed.
 * SetPickers rebuilds the bringing and covering lists for the current RsvpMemId, and changing the
 * member picker reloads that member's participant record before calling it.
 */
using JalsaLor.Maui.Model;
using JalsaLor.Maui.ViewModel;
using JalsaLor.Maui.Helpers;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Models;

namespace JalsaLor.Maui.View;

public partial class EventPage : ContentPage
{
    /// <summary>
    /// The same view model is the binding context, so changes made here through its properties
    /// reach the bindings.
    /// </summary>
    UnitEventViewModel _viewModel;

    /// <summary>
    /// Without this flag, appearing a second time would append the going items to _goingList again.
    /// </summary>
    bool _needInitial = true;

    /// <summary>
    /// The order is fixed as blank, Maybe, Yes, No. A status is matched by looking up the
    /// translated text of its enum name in this list.
    /// </summary>
    List<string> _goingList = new();

    public EventPage(UnitEventViewModel viewModel, Info info)
    {
        InitializeComponent();

        BindingContext = viewModel;
        _viewModel = viewModel;

        _viewModel.IsCM = Shared.IsChatMaster(info);
        if (!ToolBarDeleteItem.IsEnabled || !viewModel.IsCM)
            ToolbarItems.Remove(ToolBarDeleteItem);
        if (!ToolBarEditItem.IsEnabled || !viewModel.IsCM)
            ToolbarItems.Remove(ToolBarEditItem);

        RsvpForPicker.SelectedIndexChanged += RsvpForPicker_SelectedIndexChanged;
    }

    private async void RsvpForPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // The finally block resets this flag even when the lookup below throws.
            _viewModel.InRsvpChange = true;

            int RsvpMemId = _viewModel.RsvpMemName.MemId;
            _viewModel.RsvpMemId = RsvpMemId;

            // A null result means the member has no participant record for this event yet.
            _viewModel.UnitEventParticipant = await _viewModel.jalsaLorService.GetUnitEventParticipant(_viewModel.UnitEvent.EveId, RsvpMemId);

            // Left at -1 when there is no record, so the going picker shows no selection.
            int selItem = -1;
            if (_viewModel.UnitEventParticipant != null)
            {
                // the enum's name is the key of its translated text in the list
                selItem = _goingList.IndexOf(AppResources.ResourceManager.GetString(_viewModel.UnitEventParticipant.UepRsvpStatusValue.ToString(), AppResources.Culture));
            }
            else
            {
                _viewModel.UnitEventParticipant = await Info.NewUnitEventParticipant(_viewModel.MyInfo);
            }

            GoingPicker.SelectedIndex = selItem;

            // RsvpMemId is updated first, so the bringing and covering lists are filtered for the
            // newly chosen member.
            SetPickers();
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.ToString(), AppResources.OK);
        }
        finally
        {
            _viewModel.InRsvpChange = false;
        }
    }

    protected override void OnAppearing()
    {
        if ( _needInitial ) _needInitial = false; else return;

        try
        {
            // The end time is compared with local time here, while the cutoff check further down
            // compares with UtcNow.
            if (_viewModel.UnitEvent.EveEndDateTime < DateTime.Now &&
	            ToolbarItems.Contains(ToolBarEditItem) )
            {
                ToolbarItems.Remove(ToolBarEditItem);
            }

            _viewModel.RsvpMemId = _viewModel.MyInfo.MyMemberData.MyMember.MemId;

            // With fewer than two members to choose from, the member picker is pointless and its
            // section is hidden.
            if (_viewModel.MemName.Count < 2)
            {
                RsvpForSection.IsVisible = false;
            }
            else
            {
                // FindIndex returns -1 when the member is not in the list, which leaves the picker
                // with no selection.
                RsvpForPicker.SelectedIndex = _viewModel.MemName.FindIndex(m => m.MemId == _viewModel.RsvpMemId);
            }

            _goingList.Add("");
            _goingList.Add(AppResources.Maybe);
            _goingList.Add(AppResources.Yes);
            _goingList.Add(AppResources.No);
            GoingPicker.ItemsSource = _goingList;

            int selItem = -1;
            if (_viewModel.UnitEventParticipant != null)
            {
                selItem = _goingList.IndexOf(AppResources.ResourceManager.GetString(_viewModel.UnitEventParticipant.UepRsvpStatusValue.ToString(), AppResources.Culture));
            }
            GoingPicker.SelectedIndex = selItem;

            SetPickers();

            // The nullable times are converted only when they are set, so the view model keeps its
            // previous values for any that are missing.
            _viewModel.LastUpdateTime = _viewModel.UnitEvent.EveLastUpdateTime.ToLocalTime();
            if (_viewModel.UnitEvent.EveCutoffDateTime != null)
                _viewModel.CutoffDateTime = ((DateTime)_viewModel.UnitEvent.EveCutoffDateTime).ToLocalTime();
            if (_viewModel.UnitEvent.EveReminderDateTime1 != null)
                _viewModel.ReminderDateTime1 = ((DateTime)_viewModel.UnitEvent.EveReminderDateTime1).ToLocalTime();
            if (_viewModel.UnitEvent.EveReminderDateTime2 != null)
                _viewModel.ReminderDateTime2 = ((DateTime)_viewModel.UnitEvent.EveReminderDateTime2).ToLocalTime();
            if (_viewModel.UnitEvent.EveReminderDateTime3 != null)
                _viewModel.ReminderDateTime3 = ((DateTime)_viewModel.UnitEvent.EveReminderDateTime3).ToLocalTime();

            if (_viewModel.UnitEvent.EveCutoffDateTime != null && _viewModel.UnitEvent.EveCutoffDateTime < DateTime.UtcNow)
            {
                GoingPicker.IsEnabled = false;
                BringingPicker.IsEnabled = false;
                CoveringPicker.IsEnabled = false;
                TapToSetText.Text = AppResources.PastDeadline;
            }
            if (_viewModel.UnitEvent.EveEndDateTime < DateTime.Now)
            {
                GoingPicker.IsEnabled = false;
                BringingPicker.IsEnabled = false;
                CoveringPicker.IsEnabled = false;
                TapToSetText.Text = AppResources.PastDeadline;
            }

            // The count starts at 1, and each visible picker below adds one. For example, with the
            // covering and bringing pickers visible and the member picker hidden, the count is 3,
            // so the tap hint is hidden.
            int visCount = 1;
            if (CoveringPicker.IsVisible) visCount++;
            if (BringingPicker.IsVisible) visCount++;
            if (RsvpForPicker.IsVisible) visCount++;
            if (visCount > 2)
                TapToSet.IsVisible = false;
        }
        catch (Exception ex)
        {
            Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.ToString(), AppResources.OK);
        }
    }

    void SetPickers()
    {
        // past the cutoff or the end of the event they stay off
        BringingPicker.IsEnabled = !_viewModel.IsLocked();
        CoveringPicker.IsEnabled = !_viewModel.IsLocked();

        List<String> bringingList = new();
        int bringingIndex = -1;
        // The " " entry at index 0 means nothing is chosen. Needs with UenMemId 0 are unclaimed,
        // and a need claimed by this member is both listed and selected. For example, needs A(0),
        // B(7), C(5) with RsvpMemId 7 give the list [" ", A, B] and index 2.
        bringingList.Add(" ");
        if (_viewModel.UnitEventNeed != null)
        {
            foreach (UnitEventNeed need in _viewModel.UnitEventNeed)
            {
                if (need.UenMemId == 0 || need.UenMemId == _viewModel.RsvpMemId)
                {
                    bringingList.Add(need.UenTitle);
                    if (need.UenMemId == _viewModel.RsvpMemId)
                    {
                        bringingIndex = bringingList.Count - 1;
                    }
                }
            }
        }
        BringingPicker.ItemsSource = bringingList;
        BringingPicker.SelectedIndex = bringingIndex;
        // A list holding only the blank entry means there is nothing to offer.
        bool visible = bringingList.Count == 1 ? false : true;
        BringingPicker.IsVisible = visible;
        // When the event has needs but all of them are claimed by other members, the picker still
        // shows, but it is disabled.
        if (_viewModel.UnitEventNeed != null && _viewModel.UnitEventNeed.Count > 0)
        {
            // If we have events then we want to show then even if they are only "None"
            if (!visible)
            {
                BringingPicker.IsVisible = true;
                BringingPicker.IsEnabled = false;
            }
            visible = true;
        }

        // The labels and the inquiry button follow the final visible value, so they also show when
        // the picker is shown only as disabled.
        BringingPickerLabel1.IsVisible = visible;
        BringingPickerLabel2.IsVisible = visible;
        BringingInquiryButton.IsVisible = visible;
         
        // Shifts follow the same rules as needs, using UesMemId and UesTitle.
        List<String> coveringList = new();
        int coveringIndex = -1;
        coveringList.Add(" ");
        if (_viewModel.UnitEventShift != null)
        {
            foreach (UnitEventShift shift in _viewModel.UnitEventShift)
            {
                if (shift.UesMemId == 0 || shift.UesMemId == _viewModel.RsvpMemId)
                {
                    coveringList.Add(shift.UesTitle);
                    if (shift.UesMemId == _viewModel.RsvpMemId)
                    {
                        coveringIndex = coveringList.Count - 1;
                    }
                }
            }
        }
        CoveringPicker.ItemsSource = coveringList;
        CoveringPicker.SelectedIndex = coveringIndex;
        visible = coveringList.Count == 1 ? false : true;
        CoveringPicker.IsVisible = visible;
        if (_viewModel.UnitEventShift != null && _viewModel.UnitEventShift.Count > 0)
        {
            // If we have events then we want to show then even if they are only "None"
            if (!visible)
            {
                CoveringPicker.IsVisible = true;
                CoveringPicker.IsEnabled = false;
            }
            visible = true;
        }
        CoveringPickerLabel1.IsVisible = visible;
        CoveringPickerLabel2.IsVisible = visible;
        CoveringInquiryButton.IsVisible = visible;
    }

    private async void OnSwiped(object sender, SwipedEventArgs e)
    {
        // Only a right swipe goes back; every other swipe direction is ignored.
        if (e.Direction == SwipeDirection.Right)
        {
            await Shell.Current.Navigation.PopAsync();
        }
    }
}
