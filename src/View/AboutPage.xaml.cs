/*
 * Shows the about screen bound to the given AboutViewModel, hides CmIntro unless
 * Shared.IsChatMaster accepts MyInfo, and pops back on a right swipe.
 */
using JalsaLor.Maui.Helpers;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.ViewModel;

namespace JalsaLor.Maui.View;

public partial class AboutPage : ContentPage
{
	AboutViewModel _viewModel;

	public AboutPage(AboutViewModel viewModel)
	{
		InitializeComponent();
		BindingContext = viewModel;
		_viewModel = viewModel;
		// Computed once at construction; OnAppearing reads this stored value each time.
		_viewModel.IsCM = Shared.IsChatMaster(viewModel.MyInfo);
		Version.Text = AppResources.Version + " " + AppInfo.VersionString;
	}

	protected override void OnAppearing()
	{
		if (!_viewModel.IsCM) { CmIntro.IsVisible = false; }
	}

	private async void OnSwiped(object sender, SwipedEventArgs e)
	{
		if (e.Direction == SwipeDirection.Right)
		{
			await Shell.Current.Navigation.PopAsync();
		}
	}
}
