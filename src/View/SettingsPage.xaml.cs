/*
 * Settings page that fills a notification-frequency picker and a last-login label whenever it
 * appears, and sets the theme radio buttons from the saved preference once it has loaded. The
 * injected view model is both the binding context and the source of member data, which both of
 * those handlers read through MyInfo.MyMemberData.MyMember. Any exception there is shown to the
 * user as an alert containing the full exception text. Theme buttons save their choice and apply
 * it at once. Three notification check boxes behave as one exclusive choice: checking one clears
 * the other two.
 */
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;
using JalsaLor.Maui.ViewModel;

namespace JalsaLor.Maui.View;

public partial class SettingsPage : ContentPage
{

    private SettingsViewModel _viewModel;

    public SettingsPage(SettingsViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        _viewModel = viewModel;
        Loaded += Settings_Loaded;
    }

    protected override async void OnAppearing()
    {
        try
        {
            var frequency = _viewModel.SelectedMaximumFrequency;
            var pickerItems = new List<string>();
            pickerItems.Add("");
            pickerItems.Add(AppResources.OneMinute);
            pickerItems.Add(AppResources.TenMinutes);
            pickerItems.Add(AppResources.Hourly);
            pickerItems.Add(AppResources.TwelveHours);
            pickerItems.Add(AppResources.Daily);
            pickerItems.Add(AppResources.Weekly);
            MaximumFrequencyPicker.ItemsSource = pickerItems;
            // IndexOf returns -1 when the stored frequency matches none of the translated labels,
            // which leaves the picker with no selection; an empty frequency selects the blank
            // first entry.
            int index = pickerItems.IndexOf(frequency);
            MaximumFrequencyPicker.SelectedIndex = index;

            // Starts as "Never" and is replaced only when an access time exists, shown in local
            // time in a 12-hour format with AM/PM.
            _viewModel.LastLogin = AppResources.Never;
            if (_viewModel.MyInfo.MyMemberData.MyMember.MemLastWindowsAccessTime.HasValue)
                _viewModel.LastLogin =
                    _viewModel.MyInfo.MyMemberData.MyMember.MemLastWindowsAccessTime.Value.ToLocalTime().ToString("MM/dd/yy hh:mm tt");
     


        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.ToString(), AppResources.OK);
        }
    }

    protected async void Settings_Loaded(object sender, EventArgs e)
    {
        try
        {
            if (!_viewModel.MyInfo.MyMemberData.MyMember.MemAdult)
                FamilyInfoLink.IsVisible = false;

            // The theme is stored as translated label text, so a saved value that matches none of
            // the three labels leaves every button unchecked.
            var theme = Preferences.Default.Get("JalsaLorTheme", AppResources.Default);
            if (theme == AppResources.Default)
                Default.IsChecked = true;
            if (theme == AppResources.Light)
                Light.IsChecked = true;
            if (theme == AppResources.Dark)
                Dark.IsChecked = true;

        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.ToString(), AppResources.OK);
        }
    }

    void RadioButtonDefault_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // CheckedChanged also fires when a button is unchecked, so only the newly checked button
        // saves and applies its theme.
        if (((RadioButton)sender).IsChecked == true)
        {
            Preferences.Default.Set("JalsaLorTheme", AppResources.Default);
            // Unspecified lets the app follow the system theme.
            Application.Current.UserAppTheme = AppTheme.Unspecified;
        }
    }

    void RadioButtonLight_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        if (((RadioButton)sender).IsChecked == true)
        {
            Preferences.Default.Set("JalsaLorTheme", AppResources.Light);
            Application.Current.UserAppTheme = AppTheme.Light;
        }
    }

    void RadioButtonDark_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        if (((RadioButton)sender).IsChecked == true)
        {
            Preferences.Default.Set("JalsaLorTheme", AppResources.Dark);
            Application.Current.UserAppTheme = AppTheme.Dark;
        }
    }

    void OnChatsAndRemindersChanged(object sender, CheckedChangedEventArgs e)
    {
        // Unchecking does nothing, so when another handler clears this box the change does not
        // cascade further.
        if (!((CheckBox)sender).IsChecked) return;
        RemindersOnly.IsChecked = false;
        None.IsChecked = false;
        // Either notification choice shows the frequency row; choosing None hides it.
        MaximumFrequencyRow.IsVisible = true;
    }

    void OnRemindersOnlyChanged(object sender, CheckedChangedEventArgs e)
    {
        if (!((CheckBox)sender).IsChecked) return;
        ChatsAndReminders.IsChecked = false;
        None.IsChecked = false;
        MaximumFrequencyRow.IsVisible = true;
    }
    void OnNoneChanged(object sender, CheckedChangedEventArgs e)
    {
        if (!((CheckBox)sender).IsChecked) return;
        RemindersOnly.IsChecked = false;
        ChatsAndReminders.IsChecked = false;
        MaximumFrequencyRow.IsVisible = false;
    }

}
