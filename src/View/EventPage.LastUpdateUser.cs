namespace JalsaLor.Maui.View;

public partial class EventPage : ContentPage
{
    // <summary>
    // set the EveLastUpdateUser property of the UnitEvent to this UserId
    // </summary>
    private static void SetLastUpdateUser(ViewModel.UnitEventViewModel viewModel, int userId)
    {
        // A null view model or a null UnitEvent leaves nothing to update, and no exception is
        // thrown.
        var unitEvent = viewModel?.UnitEvent;
        // Only sets the value when both exist.
        if (unitEvent != null)
        {
            unitEvent.EveLastUpdateUser = userId;
        }
    }
}
