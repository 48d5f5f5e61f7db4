using CommunityToolkit.Mvvm.ComponentModel;

namespace MotorTuning
{
    /// <summary>
    /// Common base of the view models: change notification through SetProperty and
    /// OnPropertyChanged.
    /// </summary>
    internal class BaseViewModel : ObservableRecipient
    {
    }
}
