namespace JalsaLor.Maui.View;

public partial class EventEdit : ContentPage
{
    //keeps track of whether the cancel button has been clicked. This is necessary to
    //keep it from remaining false when the app moves to the add reminder page and
    //then comes back, but needed on other platforms that do not have a special cancel button
    //but fire the onappearing event when the app "refreshes".
    private static bool ReturningToPage = false;
}
