using System.ComponentModel;
using Bootstrapper.Models;

namespace Bootstrapper.ViewModels;

internal class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected ViewModelBase()
    {
        // The texts come from the resources, so a new language refreshes every binding.
        Languages.CultureChanged += (_, _) => OnPropertyChanged(string.Empty);
    }

    protected void OnPropertyChanged(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
