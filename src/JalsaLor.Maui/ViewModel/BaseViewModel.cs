using CommunityToolkit.Mvvm.ComponentModel;

namespace JalsaLor.Maui.ViewModel;

/// <summary>
/// Busy, refreshing and title state shared by every view model
/// </summary>
public partial class BaseViewModel : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotBusy))]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isRefreshing;

    [ObservableProperty]
    private string _title;

    public bool IsNotBusy => !IsBusy;
}
