using System.ComponentModel;

namespace QuameVio.Windowing
{
    /// <summary>
    /// The data behind a view; it tells the view which property changed.
    /// </summary>
    public interface IViewModel : INotifyPropertyChanged
    {
    }
}
