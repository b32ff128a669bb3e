using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;
using JalsaLor.Maui.View;

namespace JalsaLor.Maui.ViewModel;

/// <summary>
/// The More tab: members, groups, the import of member information (chat masters, on Windows) and About
/// </summary>
public partial class MoreViewModel : BaseViewModel
{
    [ObservableProperty]
    private bool _isCM;

    private readonly JalsaLorService _jalsaLorService;
    private readonly Info _info;

    public MoreViewModel(JalsaLorService jalsaLorService, Info info)
    {
        Title = AppResources.More;
        _jalsaLorService = jalsaLorService;
        _info = info;
    }

    [RelayCommand]
    private async Task GoToMembers()
    {
        await GoTo(nameof(MembersPage));
    }

    [RelayCommand]
    private async Task GoToGroups()
    {
        await GoTo(nameof(GroupsPage));
    }

    /// <summary>
    /// Import of member files, for chat masters only; the page shows it on Windows only
    /// </summary>
    [RelayCommand]
    private async Task GoToImport()
    {
        // Checked here as well as on the page, so the command does nothing for others however it
        // is called.
        if (!IsCM)
        {
            return;
        }
        await GoTo(nameof(ImportPage));
    }

    [RelayCommand]
    private async Task GoToAbout()
    {
        await GoTo(nameof(AboutPage));
    }

    /// <summary>
    /// Push a page, one at a time (each entry answers a tap, a swipe and its button)
    /// </summary>
    private async Task GoTo(string route)
    {
        if (IsBusy)
        {
            return;
        }
        try
        {
            // Held until the navigation finishes, so a second trigger of any entry meanwhile is
            // dropped.
            IsBusy = true;
            await Shell.Current.GoToAsync(route, true);
        }
        catch (Exception ex)
        {
            _jalsaLorService.LogToServer(ex.Message, "GoTo " + route);
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }
}
