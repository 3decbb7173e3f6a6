using System;
using System.Configuration;
using System.IO;
using System.Windows;
using Brirodor.MobileControl2.Update.View;

namespace Brirodor.MobileControl2.Update
{
    /// <summary>
    /// The program: creates the Bootstrapper from the settings in App.config and shows its main
    /// view model in the main window.
    /// </summary>
    public partial class App : Application
    {
        private Bootstrapper bootstrapper;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var settings = ConfigurationManager.AppSettings;
            string fallbackPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings["FallbackPath"]);

            bootstrapper = new Bootstrapper(settings["ApplicationName"], settings["DeviceName"], settings["DeviceID"],
                new Uri(settings["RemoteUri"]), settings["LocalPath"], new LocalPackageRepository(fallbackPath));

            // The window is created first: it is the owner of the error messages that the view
            // models may show as soon as they start.
            var window = new MainWindow();
            window.DataContext = bootstrapper.MainViewModel;
            window.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (bootstrapper != null)
            {
                bootstrapper.Dispose();
            }

            base.OnExit(e);
        }
    }
}
