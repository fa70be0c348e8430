/*
 * SetProperty stores a value and raises PropertyChanged only when it differs under the type's
 * default equality, so assigning the same value again notifies nobody. OnPropertyChanged does
 * nothing when there are no subscribers.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace QuameVio.Windowing
{
    /// <summary>
    /// A view model that raises PropertyChanged when a property takes a new value.
    /// </summary>
    public class BaseViewModel : IViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetProperty<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
