/*
 * Sets up the root frame and one MainViewModel for the whole process, created on first read of
 * ViewModel. The view model's data is saved whenever the phone service reports the app being
 * deactivated or closed. The service has to be added to ApplicationLifetimeObjects, or its
 * lifetime events would not reach these handlers.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using QRCoder.ViewModel;

namespace QRCoder
{
    public class App : Application
    {
        private static MainViewModel viewModel = null;

        /// <summary>
        /// The one view model of the app, made on first use.
        /// </summary>
        public static MainViewModel ViewModel
        {
            get
            {
                if (viewModel == null)
                {
                    viewModel = new MainViewModel();
                }
                return viewModel;
            }
        }

        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            var service = new PhoneApplicationService();
            service.Closing += Application_Closing;
            service.Deactivated += Application_Deactivated;
            ApplicationLifetimeObjects.Add(service);

            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;
        }

        /// <summary>
        /// Saving here as well as on Closing matters because a deactivated app can be ended without
        /// Closing ever being raised.
        /// </summary>
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            ViewModel.SaveData();
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            ViewModel.SaveData();
        }
    }
}
