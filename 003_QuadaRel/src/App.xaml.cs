/*
 * Starts the app. On the first launch it registers the settings and the Core services in the
 * shared container, creates the root frame and wires it to NavigationService and the system back
 * button. It then lets the activation handler handle the launch and applies the stored theme.
 */
using System;
using LightInject;
using QuadaRel.Activation;
using QuadaRel.Core.Helpers;
using QuadaRel.Core.Services;
using QuadaRel.Services;
using QuadaRel.Views;
using Windows.ApplicationModel.Activation;
using Windows.Storage;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace QuadaRel
{
    public sealed partial class App : Application
    {
        public App()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Registers the services on the first launch (the settings are the app's LocalSettings, so
        /// they persist), opens the start page in a new root frame and applies the saved theme.
        /// </summary>
        protected override async void OnLaunched(LaunchActivatedEventArgs args)
        {
            // This runs only when the window has no frame yet, so a later launch reuses the frame
            // and does not register the services a second time.
            if (!(Window.Current.Content is Frame))
            {
                // The settings instance goes in before the composition root, and it wraps the
                // LocalSettings values directly.
                IoC_Manager.ServiceContainer.RegisterInstance<ISettingsProvider>(new SettingsProvider(ApplicationData.Current.LocalSettings.Values));
                IoC_Manager.ServiceContainer.RegisterFrom<CompositionRoot>();

                var frame = new Frame();
                // The title-bar back button shows only while the frame has a page to go back to.
                frame.Navigated += (sender, e) => SystemNavigationManager.GetForCurrentView().AppViewBackButtonVisibility =
                    frame.CanGoBack ? AppViewBackButtonVisibility.Visible : AppViewBackButtonVisibility.Collapsed;
                NavigationService.Frame = frame;
                Window.Current.Content = frame;
                SystemNavigationManager.GetForCurrentView().BackRequested += OnBackRequested;
            }

            var activationHandler = new DefaultActivationHandler(typeof(MainPage));
            if (activationHandler.CanHandle(args))
            {
                await activationHandler.HandleAsync(args);
            }

            // This runs after the frame has become the window's content, since the theme is
            // applied only to a FrameworkElement root.
            await ThemeSelectorService.SetRequestedThemeAsync();
            Window.Current.Activate();
        }

        private void OnBackRequested(object sender, BackRequestedEventArgs e)
        {
            // Handled is true only when a page was popped; at the first page it stays false.
            e.Handled = NavigationService.GoBack();
        }
    }
}
