namespace QuameVio.Windowing
{
    /// <summary>
    /// A view that shows a view model.
    /// </summary>
    public interface IView<T> where T : IViewModel
    {
        T ViewModel { set; }
    }
}
