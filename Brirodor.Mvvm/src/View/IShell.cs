/*
 * Contract for a shell that holds the current content view model, reports errors and shuts down.
 */
using Brirodor.Mvvm.ViewModel;

namespace Brirodor.Mvvm.View
{
    public interface IShell : IMessageService
	{
        ViewModelBase CurrentContent { get; set; }
		string ApplicationName { get; set; }
        void Reset();
        void Shutdown(int exitCode);
        void Shutdown();
    }
}
