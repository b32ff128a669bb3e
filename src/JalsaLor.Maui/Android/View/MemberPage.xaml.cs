using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.Input;
using Member = JalsaLor.Models.Member;
using JalsaLor.Maui.Services;
using JalsaLor.Maui.ViewModel;

namespace JalsaLor.Maui.View;
public partial class MemberPage : ContentPage
{
	public MemberPage()
	{
		InitializeComponent();
        BindingContext = new MemberViewModel(Shell.Current.CurrentItem.CurrentItem.BindingContext as Member);
    }

    protected override void OnAppearing()
    {
        ((MemberViewModel)BindingContext).CrankItUp();
        base.OnAppearing();
    }
}
