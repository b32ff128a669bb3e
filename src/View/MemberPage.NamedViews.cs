using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.Input;
using Member = JalsaLor.Models.Member;
using JalsaLor.Maui.Services;
using JalsaLor.Maui.ViewModel;

namespace JalsaLor.Maui.View;
public partial class MemberPage : ContentPage
{
    // The named views that the page's code shows, hides and locks. The toolbar items come from the XAML;
    // these are made by BuildContent (MemberPage.Layout.cs), which lays the page out.
    Entry PhoneNumber;
    Picker GenderPicker;
    Entry Position;
    Entry Patrol;
    DatePicker BirthDay;
    Picker GradePicker;
    CheckBox AdultCheckBox;
    CheckBox ChatmasterCheckbox;
    CheckBox CopyInParents;
    CheckBox OnModeration;
    Button AddFamilyButton;
    /// <summary>
    /// The adult and youth stacks are hidden on the first appearing, and OnAppearing then shows one
    /// pair according to the member's MemAdult.
    /// </summary>
    VerticalStackLayout AdultLeft;
    VerticalStackLayout AdultRight;
    VerticalStackLayout PreventYouthInitiatedContact;
    VerticalStackLayout YouthLeft;
    VerticalStackLayout YouthRight;
    VerticalStackLayout LastUpdated;
}
