/*
 * Binds a view to one view model at a time: assigning ViewModel unsubscribes from the old model,
 * subscribes to the new one and redraws the whole view. After that, each PropertyChanged redraws
 * only the named property. Assigning null just unsubscribes, with no refresh.
 */
using System.ComponentModel;
using UnityEngine;

namespace QuameVio.Windowing
{
    /// <summary>
    /// A view component: a new view model refreshes the whole view, and each property change
    /// refreshes that property.
    /// </summary>
    public abstract class BaseView<T> : MonoBehaviour, IView<T> where T : class, IViewModel
    {
        private T m_viewModel;

        public T ViewModel
        {
            get { return m_viewModel; }
            set
            {
                if (m_viewModel != null)
                {
                    // Unsubscribing first keeps a replaced model from updating this view.
                    m_viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                }
                m_viewModel = value;
                if (m_viewModel != null)
                {
                    m_viewModel.PropertyChanged += OnViewModelPropertyChanged;
                    RefreshView();
                }
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshProperty(e.PropertyName);
        }

        protected abstract void RefreshView();

        protected abstract void RefreshProperty(string key);
    }
}
