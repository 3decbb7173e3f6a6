using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Threading;
using Brirodor.Mvvm.View;

namespace Brirodor.Mvvm.ViewModel
{
    /// <summary>
    /// Base of every view model: property change notification, the hosting shell, marshalling to
    /// the UI thread and disposal.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        // View models are created on the UI thread, so the dispatcher of the creating thread is
        // the one that UIInvoke marshals to.
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the shell hosting this view model.
        /// </summary>
        public IShell Shell { get; set; }

        /// <summary>
        /// Raises PropertyChanged for the named property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the property that the expression reads, as in
        /// OnPropertyChanged(() => Name).
        /// </summary>
        /// <param name="property">Expression reading the property.</param>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        /// <summary>
        /// Runs the action on the UI thread, waiting for it when called from another thread.
        /// </summary>
        /// <param name="action">The action.</param>
        protected void UIInvoke(Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(DispatcherPriority.Normal, action);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
