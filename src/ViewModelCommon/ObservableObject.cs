/*
 * Base for bindable objects: OnPropertyChanged raises PropertyChanged with the given name, and
 * does nothing when no handler is attached.
 */
using System.ComponentModel;

namespace Ixtelin.Synapse3.ViewModelCommon
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
