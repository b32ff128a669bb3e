using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;

namespace JalsaLor.Maui.ViewModel;

/// <summary>
/// About: the terms, policies and notes of JalsaLor, each opened in the device's browser
/// (the same web site as the Terms of Use and Privacy links of LoadingPage)
/// </summary>
public partial class AboutViewModel : BaseViewModel
{
    /// <summary>
    /// Pages are addressed as this base plus a page name, so it must end with a slash.
    /// </summary>
    private const string WebSite = "https://www.troopmessenger.example/";

    [ObservableProperty]
    private bool _isCM;

    public Info MyInfo { get; }

    private readonly JalsaLorService _jalsaLorService;

    public AboutViewModel(JalsaLorService jalsaLorService, Info info)
    {
        Title = AppResources.About;
        _jalsaLorService = jalsaLorService;
        MyInfo = info;
    }

    [RelayCommand]
    private async Task Terms()
    {
        await Open(AppResources.Terms, "TermsOfService");
    }

    [RelayCommand]
    private async Task Privacy()
    {
        await Open(AppResources.Privacy, "Privacy");
    }

    [RelayCommand]
    private async Task Licenses()
    {
        await Open(AppResources.Licenses, "Licenses");
    }

    [RelayCommand]
    private async Task UsageNotes()
    {
        await Open(AppResources.UsageNotes, "UsageNotes");
    }

    [RelayCommand]
    private async Task YouthCautions()
    {
        await Open(AppResources.YouthCautions, "YouthCautions");
    }

    /// <summary>
    /// The introduction for chat masters; the page shows its button to chat masters only
    /// </summary>
    [RelayCommand]
    private async Task ChatmasterIntro()
    {
        // The command does nothing for a member who is not a chat master, even if it is run.
        if (!IsCM)
        {
            return;
        }
        await Open(AppResources.ChatmasterIntro, "ChatmasterIntroduction");
    }

    /// <summary>
    /// Open a page of the web site in the browser; where no browser opens it, show its address
    /// </summary>
    private async Task Open(string title, string page)
    {
        await OpenInBrowser(_jalsaLorService, title, WebSite + page);
    }
}
