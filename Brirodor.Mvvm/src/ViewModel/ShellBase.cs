/*
 * Base shell view model that owns the current content view model, passes error reports to an
 * injected message service, and ends the application through the WPF Application. Setting
 * CurrentContent links the new content back to this shell, and disposing the shell disposes that
 * content.
 */
using System.Windows;
using System;
using Brirodor.Mvvm.View;

namespace Brirodor.Mvvm.ViewModel
{
    public abstract class ShellBase : ViewModelBase, IShell, IMessageService
    {
        private ViewModelBase currentContent;
        private IMessageService messageService;
		private string applicationName;

        protected ShellBase(IMessageService messageService)
        {
            if (messageService == null)
            {
                throw new ArgumentNullException("messageService");
            }
            this.messageService = messageService;
            // Points the inherited Shell at itself, as the CurrentContent setter does for each new
            // content.
            Shell = this;
        }

		public string ApplicationName
		{
			get { return applicationName; }
			set
			{
				if (value != applicationName)
				{
					applicationName = value;
					OnPropertyChanged(() => ApplicationName);
				}
			}
		}

		public ViewModelBase CurrentContent
        {
            get { return currentContent; }
            set 
			{
				// Reference comparison, so assigning the same instance again raises no change
				// notification.
				if (!ReferenceEquals(value, currentContent))
                {
                    currentContent = value;
                    if (currentContent != null)
                    {
                        // A null value clears the content without linking anything.
                        currentContent.Shell = this;
                    }
                    OnPropertyChanged("CurrentContent");
				}
			}
        }

        public virtual void Reset()
        {
			// Subclasses must override this to support reset; the base always throws.
			throw new NotSupportedException("Shell reset is not supported.");
        }

        public void Shutdown()
        {
            Application.Current.Shutdown();
        }

        public void Shutdown(int exitCode)
        {
            Application.Current.Shutdown(exitCode);
        }

        public void ShowErrorMessage(string text)
        {
            // Each overload runs the call on the injected service through UIInvoke.
            UIInvoke(() => messageService.ShowErrorMessage(text));
        }

        public void ShowErrorMessage(Exception exception)
        {
			UIInvoke(() => messageService.ShowErrorMessage(exception));
        }

		public void ShowErrorMessage(AggregateException aggregatedException)
		{
			UIInvoke(() => messageService.ShowErrorMessage(aggregatedException));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && currentContent != null)
			{
				currentContent.Dispose();
				// Cleared so that a repeated dispose does not dispose the content twice.
				currentContent = null;
			}
			base.Dispose(disposing);
		}
    }
}
