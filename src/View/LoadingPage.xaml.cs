/*
 * Startup page that picks a random camping-themed status line, applies the saved theme, and on
 * Loaded asks the view model's MyInfo for the signed-in member. A result with no error message
 * registers the member for push notifications (except on Windows), greets them, may check for
 * children still missing phone numbers, and navigates to chats or settings. A result with an error
 * message shows alerts and stops. A null result reveals phone-number entry; the lookup, two-factor
 * and resend buttons then call into the view model, whose flags decide which panels are shown.
 */
using JalsaLor.Common;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.ViewModel;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Models;
using Microsoft.Maui.Storage;
using JalsaLor.Maui.Services;
using OneSignalSDK.DotNet;
using Application = Microsoft.Maui.Controls.Application;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace JalsaLor.Maui.View;

public partial class LoadingPage : ContentPage
{
    #region Private Properties
    /// <summary>
    /// Same instance as BindingContext; the button handlers read its EnablePhone and
    /// EnableTwoFactor flags after each call to decide what to show.
    /// </summary>
    private LoadingViewModel lvm;
    /// <summary>
    /// Assigned after the try block, so it is set even when page setup throws.
    /// </summary>
    private JalsaLorService jalsaLorService;
    #endregion

    #region Constructors
    /// <summary>
    /// loading page constructor
    /// </summary>
    /// <param name="model">loading view model</param>
    /// <param name="jalsaLorService">jalsalor database service</param>
	public LoadingPage(LoadingViewModel model, JalsaLorService jalsaLorService)
    {
        try
        {
            InitializeComponent();

            BindingContext = model;
            this.lvm = model;
            Loaded += Loading_Loaded;

            // Millisecond is 0–999 and the list has 17 entries, so the index is 0–16; for example
            // 523 % 17 = 13 picks "Cleaning stove".
            var rndInt = DateTime.Now.Millisecond % preparations.Count;
            //age protection for random preparations
            if (Preferences.Default.ContainsKey("JalsaLorAdultFlag"))
            {
                // With no stored flag this block is skipped, so neither entry below is filtered
                // out.
                var adultFlag = Preferences.Default.Get("JalsaLorAdultFlag", false);
                // The nap line is replaced by index 0 for non-adults and the scoutmaster line for
                // adults.
                if (preparations[rndInt] == "Having visions of a nap" && !adultFlag)
                {
                    rndInt = 0;
                }
                if (preparations[rndInt] == "Irritating scoutmaster" && adultFlag)
                {
                    rndInt = 0;
                }
            }
            PrepAction.Text = preparations[rndInt] + " . . .";

            //icon image
            icon.WidthRequest = (Microsoft.Maui.Controls.Application.Current.Windows[0].Width) * 0.25;
            // Sizes the icon as a square a quarter of the first window's width.
            icon.HeightRequest = (Microsoft.Maui.Controls.Application.Current.Windows[0].Width) * 0.25;

            //get the users theme preference
            string JalsaLorTheme = Preferences.Default.Get("JalsaLorTheme", AppResources.Default);
            //set the theme
            if (JalsaLorTheme == AppResources.Dark)
            {
                // A stored value matching neither Dark nor Light leaves UserAppTheme unchanged.
                Application.Current.UserAppTheme = AppTheme.Dark;
            }

            if (JalsaLorTheme == AppResources.Light)
            {
                Application.Current.UserAppTheme = AppTheme.Light;
            }


            Version.Text = AppResources.Version + " " + AppInfo.VersionString;

            LookupPhoneButton.Clicked += LookupPhoneButton_Clicked;
            CheckTwoFactorButton.Clicked += CheckTwoFactorButton_Clicked;
            ResendOneTimePasswordButton.Clicked += ResendOneTimePasswordButton_Clicked;
            
        }
        catch (Exception ex)
        {
            // The alert is not awaited, so the constructor continues and still stores the service.
            Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.ToString(), AppResources.OK);
        }

        this.jalsaLorService = jalsaLorService;
    }
    #endregion

    #region Event Handlers
    private async void LookupPhoneButton_Clicked(object sender, EventArgs e)
    {

        // Passes the entry control itself rather than its text.
        await lvm.LookupPhone(PhoneNumber);
        if (!lvm.EnablePhone)
        {
            // The phone panel hides only when the view model turns EnablePhone off after the
            // lookup.
            EnterPhoneNumber.IsVisible = false;
        }
        if (lvm.EnableTwoFactor)
        {
            Enter2FA.IsVisible = true;
            // Focus moves to the one-time password field as the two-factor panel and terms appear.
            OneTimePassword.Focus();
            TermsOfUse.IsVisible = true;
        }
    }

    private async void CheckTwoFactorButton_Clicked(object sender, EventArgs e)
    {
        // The terms checkbox must be ticked before any two-factor check is attempted.
        if (!Accepted.IsChecked)
        {
            await Shell.Current.DisplayAlert(AppResources.CheckoffRequired, AppResources.PleaseReviewAndAgree, AppResources.OK);
            return;
        }
        // The three controls stay disabled while the check is pending so the code cannot be
        // resubmitted or resent mid-request, and are re-enabled once it completes.
        CheckTwoFactorButton.IsEnabled = false;
        ResendOneTimePasswordButton.IsEnabled = false;
        OneTimePassword.IsEnabled = false;
        await lvm.CheckTwoFactor(OneTimePassword);
        OneTimePassword.IsEnabled = true;
        CheckTwoFactorButton.IsEnabled = true;
        ResendOneTimePasswordButton.IsEnabled = true;
    }

    private async void ResendOneTimePasswordButton_Clicked(object sender, EventArgs e)
    {
        await lvm.Resend();
    }

    /// <summary>
    /// listener for when the page is loaded/shown
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
	protected async void Loading_Loaded(object sender, EventArgs e)
    {
        try
        {
            // A null response means no signed-in member and falls through to the phone-entry setup
            // at the end.
            var response = await lvm.MyInfo.Get();
            if (response != null)
            {
                // Any non-empty ErrorMessage is treated as a failed start and ends with the tab
                // bar hidden.
                if (response.ErrorMessage != string.Empty)
                {
                    response.InitialServerDown = true;
                    if (response.ErrorMessage == "JalsaLor server is currently unavailable, please try later")
                    {
                        await Shell.Current.DisplayAlert(AppResources.ApplicationError, AppResources.JalsalorServerDown, AppResources.OK);
                    }
                    else
                    if (response.ErrorMessage == "Internet is currently unavailable, please try later")
                    {
                        await Shell.Current.DisplayAlert(AppResources.ApplicationError, AppResources.InternetUnavailable, AppResources.OK);
                    }
                    else
                    {
                        await Shell.Current.DisplayAlert(AppResources.ApplicationError, response.ErrorMessage, AppResources.OK);
                    }
                    // The two connectivity messages keep the stored secrets so a later launch can
                    // retry; any other error clears them and asks for a restart.
                    if (response.ErrorMessage != "JalsaLor server is currently unavailable, please try later" && response.ErrorMessage != "Internet is currently unavailable, please try later")
                    {
                        //clear secrets when sanity check failed
                        Info.ClearAppSecrets();
                        await Shell.Current.DisplayAlert(AppResources.ApplicationError, AppResources.PleaseExitAndRestartJalsaLor, AppResources.OK);
                    }
                    // Hiding the tab bar keeps the user on this page after a failed start.
                    Shell.SetTabBarIsVisible(Application.Current.MainPage, false);
                    return;
                }
                // The OneSignal external id is "M" plus the member id and the unit tag is "U"; for
                // example member 42 in unit 7 logs in as "M42" with tag U=7.
                if (!OperatingSystem.IsWindows())
                {
                    // Shared state is set before the notification handlers are attached so they
                    // can reach it.
                    Helpers.Shared.Info = lvm.MyInfo;
                    Helpers.Shared.JalsaLorService = jalsaLorService;
                    OneSignal.Login("M" + lvm.MyInfo.MyMemberData.MyMember.MemId.ToString());
                    OneSignal.User.AddTag("U", lvm.MyInfo.MyMemberData.MyUnit.UniId.ToString());
                    OneSignal.Notifications.Clicked += Helpers.Shared.OnNotificationsClick;
                    OneSignal.Notifications.WillDisplay += Helpers.Shared.OnNotificationWillShow;
                }

                if(lvm.MyInfo.MyMemberData.MyMember.MemGenderValue == Member.Gender.Female)
                {
                    Username.Text = AppResources.WelcomeFemale + " " + lvm.MyInfo.MyMemberData.MyMember.MemFirst;
                }
                else
                {
                    Username.Text = AppResources.Welcome + " " + lvm.MyInfo.MyMemberData.MyMember.MemFirst;
                }

                // The check runs when no parent date is stored or the stored date plus seven days
                // is before today; a date saved exactly seven days ago gives AddDays(7) == Today
                // and does not run it.
                var doShow = false;
                if (!Preferences.Default.ContainsKey("JalsaLorParentDate"))
                {
                    doShow = true;
                }
                else
                {
                    if (Preferences.Default.Get("JalsaLorParentDate", DateTime.MinValue).AddDays(7) < DateTime.Today)
                    {
                        doShow = true;
                    }
                }
                if (doShow)
                {
                    // Looks up this member's children who still need phone numbers.
                    var members = await jalsaLorService.GetFamilyMembers(Constants.QueryJoins.ChildrenNeedingPhoneNumbers, lvm.MyInfo.MyMemberData.MyMember.MemId);
                    if (members == null || members.Count == 0)
                    {
                        // The date is written only when absent, so once stored it is never
                        // refreshed here and the check repeats on every launch after the first
                        // week.
                        if (!Preferences.Default.ContainsKey("JalsaLorParentDate"))
                        {
                            Preferences.Default.Set("JalsaLorParentDate", DateTime.Today);
                        }
                    }
                    else
                    {
                        // Children still needing phone numbers send the user to settings instead
                        // of chats.
                        await Shell.Current.DisplayAlert(AppResources.SetupNeeded, AppResources.PleaseEnterYouthPhone, AppResources.OK);
                        await Shell.Current.GoToAsync("//SettingsPage", true);
                        return;
                    }
                }

                // A short pause before navigating to chats.
                await Task.Delay(5);
                await Shell.Current.GoToAsync("//ChatsPage", true);
                return;
            }
            // Reached only when MyInfo.Get returned null, switching the page into account setup.
            PrepAction.Text = AppResources.SettingUpYourAccount;
            EnterPhoneNumber.IsVisible = true;
            PhoneNumber.Focus();
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.ToString(), AppResources.OK);
        }
    }
    #endregion

    #region Preparations
    /// <summary>
    /// Order matters: index 0 is the fallback for the age-filtered entries, and Count is the
    /// modulus for the random pick.
    /// </summary>
    private static List<string> preparations = new(){
        "Changing flashlight batteries",
    "Gathering kindling",
    "Setting up rain fly",
    "Filling water bottle",
    "Digging latrine",
    "Hanging bear bag ropes",
    "Applying insect repellant",
    "Sharpening axe",
    "Having visions of a nap",
    "Irritating scoutmaster",
    "Fluffing pillow",
    "Applying sunscreen",
    "Pumping water",
    "Cleaning stove",
    "Preparing s'mores",
    "Turning off cell phone!",
    "Hanging hammock"
    };
    #endregion
}
