/*
 * Code-behind for a page that shows and edits a group's adult and youth member lists. The
 * constructor uses Shared.IsChatMaster to decide which toolbar items and add buttons stay and
 * whether editing is allowed. Collection-change handlers keep the pencil icons in step with list
 * sizes. OnAppearing does its setup only once per page instance. For a new group it offers to link
 * an upcoming event not already tied to one of the unit's groups, and for an existing group it
 * loads the event title, update time and members. Radio buttons resize the two grid columns, and a
 * right swipe pops the page.
 */
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using JalsaLor.Models;
using JalsaLor.Maui.Helpers;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Services;
using JalsaLor.Maui.ViewModel;
using JalsaLor.Maui.Resources.Translations;
using System.Text.RegularExpressions;
using Group = JalsaLor.Models.Group;

namespace JalsaLor.Maui.View;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class GroupPage : ContentPage
{
    private GroupViewModel _viewModel;
    private Info _info;
    /// <summary>
    /// Starts true and is cleared on the first OnAppearing, so reappearing (for example after
    /// returning from a pushed page) does not reload or re-prompt.
    /// </summary>
    bool _needInitial = true;

    public GroupPage(GroupViewModel viewModel, Info info)
    {
        // InitializeComponent runs before _viewModel is assigned, so the radio button handlers
        // below guard against a null view model.
        InitializeComponent();
        BindingContext = viewModel;
        _viewModel = viewModel;
        _info = info;
        // Editing starts enabled and is switched off below when the save item is disabled or the
        // user is not chat master.
        _viewModel.CanEdit = true;

        viewModel.IsCM = Shared.IsChatMaster(info);
        viewModel.IsNotCM = !_viewModel.IsCM;

        // Toolbar items are removed rather than hidden; OnAppearing may try removing them again,
        // which is harmless once they are gone.
        if (!ToolBarDeleteItem.IsEnabled || !viewModel.IsCM)
        {
            ToolbarItems.Remove(ToolBarDeleteItem);
        }

        if (!ToolBarSaveItem.IsEnabled || !viewModel.IsCM)
        {
            
            ToolbarItems.Remove(ToolBarSaveItem);
            AddAdultButton.IsVisible = false;
            AddAdultButton.IsEnabled = false;
            AddYouthButton.IsVisible = false;
            AddYouthButton.IsEnabled = false;
            _viewModel.CanEdit= false;
        }

        // Subscribing keeps the pencil icons correct as GetGroupMembers fills the lists and
        // deletions empty them.
        _viewModel.AdultMembers.CollectionChanged += AdultMembers_CollectionChanged;
        _viewModel.YouthMembers.CollectionChanged += YouthMembers_CollectionChanged;

    }

    private void AdultMembers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // The pencil shows only for a chat master with at least one member, so deleting the last
        // adult hides it.
        if (_viewModel.AdultMembers.Count == 0 || !_viewModel.IsCM)
        {
            PencilOffAdults.IsVisible = false;
            return;
        }
        PencilOffAdults.IsVisible = true;
    }
    private void YouthMembers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (_viewModel.YouthMembers.Count == 0 || !_viewModel.IsCM)
        {
            PencilOffYouth.IsVisible = false;
            return;
        }
        PencilOffYouth.IsVisible = true;
    }

    protected override async void OnAppearing()
    {
      
        try {
            // Guard that lets the rest of the method run only on the first appearance.
            if (_needInitial)
            {
                _needInitial = false;
            }
            else
            {
                return;
            }

            // Show or hide Group name
            if (_viewModel.CurrentGroup.GroName == _viewModel.MyInfo.MyMemberData.MyUnit.UniName ||
                _viewModel.CurrentGroup.GroName == "Moderators"                                  ||
                !_viewModel.IsCM)
            {
                GroupNameEntry.IsVisible = false;
                // The group named after the user's unit and the Moderators group keep a read-only
                // name label, and cannot be deleted even by a chat master.
                if ((_viewModel.CurrentGroup.GroName == _viewModel.MyInfo.MyMemberData.MyUnit.UniName ||
                _viewModel.CurrentGroup.GroName == "Moderators")  && ToolbarItems.Contains(ToolBarDeleteItem))
                {
                    ToolbarItems.Remove(ToolBarDeleteItem);
                }
            }
            else
            {
                GroupNameLabel.IsVisible = false;
            }
            if (!_viewModel.IsCM)
            {
                PencilOffAdults.IsVisible = false;
                PencilOffYouth.IsVisible = false;
                Grid.RowDefinitions[6].Height = 0;
            }
            // An unsaved group (GroId 0) has no audit history to show.
            if (_viewModel.CurrentGroup.GroId == 0 || !_viewModel.IsCM)
            {
                ToolbarItems.Remove(ToolBarAuditItem);
            }

            // New-group path: it returns before members or the update time are loaded, and
            // LastUpdated is hidden because nothing has been saved yet.
            if (_viewModel.CurrentGroup.GroId == 0) // New Group
            {
                _viewModel.CurrentGroup.GroName = "";
                LastUpdated.IsVisible = false;
                ToolbarItems.Remove(ToolBarDeleteItem);
                // Answering No leaves a blank, unlinked group for the user to name by hand.
                if (await Shell.Current.DisplayAlert(AppResources.NewGroup, AppResources.IsTheNewGroup, AppResources.Yes, AppResources.No))
                {
                    // Only query your own groups
                    List<int> eventsLinkedToGroup=new List<int>();
                    Group grp = await Info.NewGroup(_info);
                    grp.GroUniId = _info.MyMemberData.MyUnit.UniId;
                    await grp.Query("GroUniId");
                    if (!String.IsNullOrEmpty(grp.ErrorMessage))
                    {
                        await Shell.Current.DisplayAlert(AppResources.FetchError, grp.ErrorMessage, AppResources.OK);
                        return;
                    }

                    // Gathers event ids already linked to any of the unit's groups, so each event
                    // is offered for at most one group; null and 0 both mean no event.
                    foreach (Group g in grp.QueryList)
                    {
                        if (g.GroEveId != null && g.GroEveId != 0)
                        {
                            eventsLinkedToGroup.Add((int)g.GroEveId);
                        }
                    }

                    Dictionary<int, MemName> eventDict = new Dictionary<int, MemName> { };
                    foreach (UnitEvent e in await _viewModel.jalsaLorService.GetUnitEvents())
                    {
                        // Past events are skipped. MemName is reused so the popup can list events,
                        // with the date prefix in MemFirst and the title in MemLast; an event on 5
                        // March titled Picnic shows as "Mar 5:" and "Picnic".
                        if ( e.EveWhenDateTime < DateTime.Now) continue;
                        if(eventsLinkedToGroup.Contains(e.EveId)) continue;
                        MemName mem = new MemName();
                        mem.MemAdult = false;
                        mem.MemFirst = e.EveWhenDateTime.ToString("MMM d") + ":";
                        mem.MemLast = e.EveTitle;
                        eventDict.Add(e.EveId, mem);
                    }

                    // Show Popup
                    var popup = new PopupSelectMember(eventDict);
                    var result = await Shell.Current.CurrentPage.ShowPopupAsync(popup);

                    // A non-int result, such as a dismissed popup, or an id of 0 or less leaves
                    // the group unlinked.
                    if (result is int)          // Result is selected ID
                    {
                        int selected = (int)result;
                        if (selected > 0)
                        {
                            _viewModel.CurrentGroup.GroEveId = selected;
                            _viewModel.EventTitle = eventDict[selected].MemFirst + " " + eventDict[selected].MemLast;
                            _viewModel.HasEvent = true;

                            // The title joins the two parts with a space, giving "Mar 5: Picnic"
                            // (13 characters), which is used whole; anything longer is cut to its
                            // first 30 characters. The entry text is set directly as well.
                            if (_viewModel.EventTitle.Length > 30)
                            {
                                _viewModel.CurrentGroup.GroName = _viewModel.EventTitle.Substring(0, 30); // Must less than 30 characters
                            }
                            else
                            {
                                _viewModel.CurrentGroup.GroName= _viewModel.EventTitle; 
                            }
                            GroupNameEntry.Text = _viewModel.CurrentGroup.GroName;
                        }
                    }
                }
                return;
            }

            // Existing group linked to an event: if the fetch fails, for example because the event
            // was removed, a fixed message replaces the title. The format matches the "Mar 5:
            // Picnic" form used for new groups.
            if (_viewModel.CurrentGroup.GroEveId != null && _viewModel.CurrentGroup.GroEveId != 0)
            {
                _viewModel.HasEvent = true;
                UnitEvent ue = await Info.NewUnitEvent(_info);
                ue.EveId = (int)_viewModel.CurrentGroup.GroEveId;
                bool success = await ue.Fetch();
                if (success)
                {
                    _viewModel.EventTitle = ue.EveWhenDateTime.ToString("MMM d") + ": " + ue.EveTitle;
                }
                else
                {
                    _viewModel.EventTitle = AppResources.EventNoLongerOnFile;
                }
            }
             // The stored update time is converted to local time for display.
             _viewModel.LastUpdateTime = _viewModel.CurrentGroup.GroLastUpdateTime.ToLocalTime();
            await _viewModel.GetGroupMembers();
            // Width is not yet positive before the first layout pass, so the split is skipped
            // then. Otherwise the columns get equal halves, matching the Both view.
            if (Width > 0) {
                Grid.ColumnDefinitions[0].Width = Width / 2;
                Grid.ColumnDefinitions[1].Width = Width / 2;
            }
            InvalidateMeasure();
            base.OnAppearing();
        }
        catch (Exception ex)
        {
            // Any failure in the setup shows the full exception text instead of crashing the page.
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.ToString(), AppResources.OK);
        }
    }
    private void RadioButtonAdults_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        if (_viewModel == null) { return; }
        // CheckedChanged fires for the button being unchecked as well, so only the newly checked
        // button acts. Showing adults gives column 1 the full width and collapses column 0.
        if (!((RadioButton)sender).IsChecked) { return; }
        _viewModel.ShowYouth = false;
        _viewModel.ShowAdults = true;

        if (Width > 0)
        {
            Grid.ColumnDefinitions[0].Width = 0;
            Grid.ColumnDefinitions[1].Width = Width;
        }
        InvalidateMeasure();
    }

    private void RadioButtonYouth_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        if (_viewModel == null) { return; }
        if (!((RadioButton)sender).IsChecked) { return; }

        // The mirror of the adults case: column 0 gets the full width and column 1 collapses.
        _viewModel.ShowAdults = false;
        _viewModel.ShowYouth = true;

        if (this.Width > 0)
        {
            Grid.ColumnDefinitions[0].Width = Width;
            Grid.ColumnDefinitions[1].Width = 0;
        }
        InvalidateMeasure();
    }

    private void RadioButtonBoth_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        if (_viewModel == null) { return; }
        if (!((RadioButton)sender).IsChecked) { return; }

        // Both lists are shown, with the width split evenly, the same as the initial layout in
        // OnAppearing.
        _viewModel.ShowYouth = true;
        _viewModel.ShowAdults = true;

        if (this.Width > 0)
        {
            Grid.ColumnDefinitions[0].Width = Width / 2;
            Grid.ColumnDefinitions[1].Width = Width / 2;
        }
        InvalidateMeasure();
    }

    private async void DeleteAdult(object sender, EventArgs e)
    {
        // the spacer buttons above the lists carry no member id
        if (!int.TryParse(((ImageButton)sender).ClassId, out int Id)) { return; }
        // Each delete button's ClassId carries the member id passed to the view model.
        await _viewModel.DeleteGroupAdult(Id);

    }
    private async void DeleteYouth(object sender, EventArgs e)
    {
        // Same ClassId handling as DeleteAdult, but for the youth list.
        if (!int.TryParse(((ImageButton)sender).ClassId, out int Id)) { return; }
        await _viewModel.DeleteGroupYouth(Id);
    }
    private async void OnSwiped(object sender, SwipedEventArgs e)
    {
        // Only a right swipe navigates back, with animation; other directions are ignored.
        if (e.Direction == SwipeDirection.Right)
        {        
            await Shell.Current.Navigation.PopAsync(true);
        }
    }

}
