/*
 * Binds the page to an injected view model and, on first appearance only, fills CmPicker with five
 * localized options and selects the first. Any exception during that setup is shown as an alert
 * through the current Shell.
 */
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.ViewModel;

namespace JalsaLor.Maui.View;

public partial class ImportPage : ContentPage
{
    private bool _needInitial = true;
    public ImportPage(ImportViewModel viewModel)
    {
        InitializeComponent();

        BindingContext = viewModel;
    }

    protected override void OnAppearing()
    {
        // Later appearances return early, so the picker is not rebuilt and the user's choice is
        // kept.
        if (_needInitial)
        {
            _needInitial = false;
        }
        else
        {
            return;
        }

        try
        {
            List<string> cmOptions = new List<string>();
            cmOptions.Add(AppResources.CmAllPositionsYP);
            cmOptions.Add(AppResources.CmAllPositions);
            cmOptions.Add(AppResources.CmAllYP);
            cmOptions.Add(AppResources.CmAllAdults);
            cmOptions.Add(AppResources.CmNone);
            CmPicker.ItemsSource = cmOptions;
            // Index 0 is CmAllPositionsYP, the first option added.
            CmPicker.SelectedIndex = 0;
        }
        catch (Exception e)
        {
            Shell.Current.DisplayAlert(AppResources.ApplicationError, e.ToString(), AppResources.OK);
        }
    }
}
