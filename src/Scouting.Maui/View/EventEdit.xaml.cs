using JalsaLor.Maui.Helper;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.ViewModel;
using JalsaLor.Models;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace JalsaLor.Maui.View;

public partial class EventEdit : ContentPage
{
	EventsViewModel viewModel = EventsViewModel.Instance;
	public EventEdit()
	{
        InitializeComponent();
        BindingContext = EventsViewModel.Instance;

        MyLocalApplication.CatchHistory.Push("EventEdit");
	}
    async void EditClicked(System.Object sender, System.EventArgs e)
    {
        Location location;
        if (viewModel.ChangeCoordinator == Enums.COORDINATORChangeType.changed)
        {
            SmsMessage smsmessage = new SmsMessage();
            smsmessage.To = viewModel.Selectedneed.UenName;
            location = await Geolocation.GetLocationAsync(new GeolocationRequest());
            smsmessage.Message = String.Format(AppResources.Changed_Coordination_For_Your_Help_at_Event__0__for_Authority__1_, viewModel.Selectedneed.Title, viewModel.Selectedneed.AutName);
            try
            {
                await viewModel.ReallyChangeDataAsync(MyLocalApplication.USER.MemId, viewModel.Selectedneed.Id, Convert.ToInt32(viewModel.Selectedneed.MemId));
                await Sms.Default.ComposeAsync(smsmessage);
            }
            catch
            {
                CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                ToastDuration duration = ToastDuration.Long;
                double fontSize = 24;
                var toast = Toast.Make(AppResources.You_registered_your_coordinator_error, duration, fontSize);
                await toast.Show(cancellationTokenSource.Token);
                return;
            }
        }
        if (viewModel.ChangeVehicle == Enums.VEHICLEChangeType.changed)
        {
            SmsMessage smsmessage = new SmsMessage();
            smsmessage.To = viewModel.Selectedneed.UenName;
            location = await Geolocation.GetLocationAsync(new GeolocationRequest());
            smsmessage.Message = String.Format(AppResources.Changed_Coordination_For_Your_Help_at_Event__0__for_Authority__1_, viewModel.Selectedneed.Title, viewModel.Selectedneed.AutName);
            try
            {
                await viewModel.ReallyChangeDataAsync(MyLocalApplication.USER.MemId, viewModel.Selectedneed.Id, Convert.ToInt32(viewModel.Selectedneed.MemId));
                await Sms.Default.ComposeAsync(smsmessage);
            }
            catch
            {
                CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                ToastDuration duration = ToastDuration.Long;
                double fontSize = 24;
                var toast = Toast.Make(AppResources.You_registered_your_coordinator_error, duration, fontSize);
                await toast.Show(cancellationTokenSource.Token);
                return;
            }
        }
        
        if (viewModel.ChangeComfortably== Enums.COMFORTABLYChangeType.changed)
        {
            SmsMessage smsmessage = new SmsMessage();
            smsmessage.To = viewModel.Selectedneed.UenName;
            location = await Geolocation.GetLocationAsync(new GeolocationRequest());
            smsmessage.Message = String.Format(AppResources.Change_Is_Comfortable_For_Your_Help_at_Event__0__for_Authority__1_, viewModel.Selectedneed.Title, viewModel.Selectedneed.AutName);
            try
            {
                await viewModel.ReallyChangeDataAsync(MyLocalApplication.USER.MemId, viewModel.Selectedneed.Id, Convert.ToInt32(viewModel.Selectedneed.MemId));
                await Sms.Default.ComposeAsync(smsmessage);
            }
            catch
            {
                CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                ToastDuration duration = ToastDuration.Long;
                double fontSize = 24;
                var toast = Toast.Make(AppResources.You_registered_your_coordinator_error, duration, fontSize);
                await toast.Show(cancellationTokenSource.Token);
                return;
            }
        }
        MyLocalApplication.CatchHistory.Clear();
        viewModel.NEED.IsVisible = !viewModel.NEED.IsVisible;

        await Navigation.PopAsync();

    }
    void FullShowBringClick(System.Object sender, System.EventArgs e)
    {
        if (((Button)sender).Text == AppResources.Full)
        {
            Task.Run(async () =>
            {
                return App.apiService2.ShowFulledBring((((Button)sender).ClassId).ToString(), MyLocalApplication.userMyLanguage, MyLocalApplication.BearerToken!);
            });
        }
        else
        {
            Task.Run(async () =>
            {
                return App.apiService2.ShowNeedBring((((Button)sender).ClassId).ToString(), MyLocalApplication.userMyLanguage, MyLocalApplication.BearerToken!);
            });
        }
    }
    void ShowBringClick(System.Object sender, System.EventArgs e)
    {
        Task.Run(async () =>
        {
            return App.apiService2.ShowBring((((ImageButton)sender).ClassId).ToString(), MyLocalApplication.userMyLanguage, MyLocalApplication.BearerToken!);
        });
    }
    void DeleteBringClick(System.Object sender, System.EventArgs e)
    {
        Task.Run(async () =>
        {
            return  App.apiService2.DeleteBring((((ImageButton)sender).ClassId).ToString(), viewModel.Selectedneed.Id, MyLocalApplication.userMyLanguage, MyLocalApplication.BearerToken!);
        });
    }

}
