/*
 * Shows error messages in a WPF message box owned by the main window, with no caption; the
 * exception overloads reduce to message text.
 */
using System;
using System.Windows;
using Brirodor.Mvvm.ViewModel;

namespace Brirodor.Mvvm.View
{
    public class MessageBoxService : IMessageService
    {
        public void ShowErrorMessage(string text)
        {
			MessageBox.Show(Application.Current.MainWindow, text, null, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }

        public void ShowErrorMessage(AggregateException aggregatedException)
        {
			// Only the first inner exception's message is shown.
			ShowErrorMessage(aggregatedException.InnerException.Message);
        }

        public void ShowErrorMessage(Exception exception)
        {
			ShowErrorMessage(exception.Message);
        }
    }
}
