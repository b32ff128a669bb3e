namespace JalsaLor.Maui.View;

public partial class EventPage : ContentPage
{
    // <summary>
    // set the EveLastUpdateUser property of the UnitEvent to this UserId
    // </summary>
    private static void SetLastUpdateUser(ViewModel.UnitEventViewModel viewModel, int userId)
    {
        var unitEvent = viewModel?.UnitEvent;
        if (unitEvent != null)
        {
            unitEvent.EveLastUpdateUser = userId;
        }
    }

    // <summary>
    // return the view model
    // </summary>
    private static dynamic GetViewModel(ViewModel.UnitEventViewModel viewModel) => viewModel;

    // <summary>
    // return the UnitEvent property of the view model or null
    // </summary>
    private static dynamic? GetUnitEvent(ViewModel.UnitEventViewModel? viewModel) => viewModel?.UnitEvent;
}
