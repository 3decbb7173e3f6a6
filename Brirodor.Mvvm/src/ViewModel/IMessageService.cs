/*
 * Reports an error to the user from text or an exception.
 */
using System;

namespace Brirodor.Mvvm.ViewModel
{
	public interface IMessageService
	{
		void ShowErrorMessage(string text);
		void ShowErrorMessage(Exception exception);
		void ShowErrorMessage(AggregateException aggregatedException);
	}
}
