using JalsaLor.Maui.ViewModel;

namespace JalsaLor.Maui.View;

public partial class EventEdit : ContentPage
{
    public EventEdit(UnitEventEditModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    //keeps track of whether the cancel button has been clicked. This is necessary to
    //keep it from remaining false when the app moves to the add reminder page and
    //then comes back, but needed on other platforms that do not have a special cancel button
    //but fire the onappearing event when the app "refreshes".
    private static bool ReturningToPage = false;

    //radio button - whether shifts cutoff time
    private void OnCutoffChanged(object sender, CheckedChangedEventArgs e)
    {
        if (Cutoff == null) return;

        if (RadioNo.IsChecked == true)
            Cutoff.IsEnabled = false;
        else
            Cutoff.IsEnabled = true;
    }

    //radio button group - reminder interval
    private void OnRadioButtonChanged(object sender, CheckedChangedEventArgs e)
    {
        UnitEventEditModel theModel = this.BindingContext as UnitEventEditModel;

        //set all to start
        Radio0.IsChecked = false;
        Radio1.IsChecked = false;
        Radio2.IsChecked = false;
        Radio3.IsChecked = false;

        //turn the chosen one on
        if (((RadioButton)sender).Content.ToString() == "None")
        {
            Radio0.IsChecked = true;
            theModel.UnitReminderes = 0;
        }
        if (((RadioButton)sender).Content.ToString() == "1")
        {
            Radio1.IsChecked = true;
            theModel.UnitReminderes = 1;
        }
        if (((RadioButton)sender).Content.ToString() == "2")
        {
            Radio2.IsChecked = true;
            theModel.UnitReminderes = 2;
        }
        if (((RadioButton)sender).Content.ToString() == "3")
        {
            Radio3.IsChecked = true;
            theModel.UnitReminderes = 3;
        }

        theModel.ResetReminders();
    }

    //shows or hides the cost block
    private void Cost_TextChanged(object sender, TextChangedEventArgs e)
    {
        UnitEventEditModel theModel = this.BindingContext as UnitEventEditModel;
        if (theModel != null)
        {
            if (theModel.UnitEvent.EveCost > 0)
            {
                theModel.CreateGroup = false; //must change theModel.CreateGroup because the getter gets called
                                              //right after this call, setting this.CreateGroupCheckBox.IsChecked = false
                                              //after it was set = true by the getter
                this.CreateGroupCheckBox.IsEnabled = true;
            }
            else
                this.CreateGroupCheckBox.IsEnabled = false;
        }
    }
}
