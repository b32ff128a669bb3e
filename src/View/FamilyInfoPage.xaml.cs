/*
 * Binds the page to its injected view model and has that view model load family members whenever
 * the page appears.
 */
using JalsaLor.Maui.ViewModel;

namespace JalsaLor.Maui.View
{
    public partial class FamilyInfoPage : ContentPage
	{
		private FamilyInfoViewModel _viewModel;

		public FamilyInfoPage(FamilyInfoViewModel viewModel)
		{
            InitializeComponent();
			BindingContext = viewModel;
            _viewModel = viewModel;
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, so members reload when navigating back, not just on first
            // display.
            _viewModel.GetFamilyMembers();
        }
    }
}
