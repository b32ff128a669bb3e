using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;
using JalsaLor.Maui.View;
using JalsaLor.Models;

namespace JalsaLor.Maui.ViewModel;

/// <summary>
/// Busy, refreshing and title state shared by every view model, and what several of them do alike
/// </summary>
public partial class BaseViewModel : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotBusy))]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isRefreshing;

    [ObservableProperty]
    private string _title;

    public bool IsNotBusy => !IsBusy;

    /// <summary>
    /// Open the member page on a member, as on file now
    /// </summary>
    protected async Task OpenMemberAsOnFile(JalsaLorService jalsaLorService, Info info, Member member)
    {
        // A null member does nothing, and IsBusy blocks a second open while one is under way.
        if (member == null || IsBusy)
        {
            return;
        }
        try
        {
            IsBusy = true;
            // The member is fetched fresh by id, so the page shows what is on file now. A failed
            // fetch shows its error and does not navigate.
            Member current = await Info.NewMember(info);
            current.MemId = member.MemId;
            if (!await current.Fetch())
            {
                await Shell.Current.DisplayAlert(AppResources.FetchError, current.ErrorMessage, AppResources.OK);
                return;
            }
            await Shell.Current.GoToAsync(nameof(MemberPage), true, new Dictionary<string, object>
            {
                { nameof(Member), current }
            });
        }
        catch (Exception ex)
        {
            jalsaLorService.LogToServer(ex.Message, "GoToDetails");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.ToString(), AppResources.OK);
        }
        finally
        {
            // Runs on every path, including the early return after a failed fetch.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Tell who updated a member, group or event last
    /// </summary>
    protected static async Task DisplayLastUpdateUser(JalsaLorService jalsaLorService, int memId)
    {
        try
        {
            var name = await jalsaLorService.GetMemberName(memId);
            await Shell.Current.DisplayAlert(AppResources.LastUpdated, name, AppResources.OK);
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "ShowLastUpdateUser");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
    }

    /// <summary>
    /// Insert a member into a list sorted by first and last name, after those of the same name
    /// </summary>
    protected static void InsertByName(ObservableCollection<Member> members, Member member)
    {
        // The scan uses <= so a new member goes after any equal names. Adding Ann Lee to Ann Lee,
        // Bob Roe inserts at index 1.
        int index = 0;
        while (index < members.Count &&
               string.Compare(members[index].MemFirst + " " + members[index].MemLast, member.MemFirst + " " + member.MemLast, StringComparison.CurrentCulture) <= 0)
        {
            index++;
        }
        members.Insert(index, member);
    }

    /// <summary>
    /// Open the address in the browser; where no browser opens it, show it
    /// </summary>
    protected static async Task OpenInBrowser(JalsaLorService jalsaLorService, string title, string address)
    {
        try
        {
            // If the browser returns false or throws, the method falls through to showing the
            // address in an alert; an exception is also logged.
            if (await Browser.Default.OpenAsync(new Uri(address), BrowserLaunchMode.SystemPreferred))
            {
                return;
            }
        }
        catch (Exception ex)
        {
            jalsaLorService.LogToServer(ex.Message, "Open");
        }
        await Shell.Current.DisplayAlert(title, address, AppResources.OK);
    }
}
