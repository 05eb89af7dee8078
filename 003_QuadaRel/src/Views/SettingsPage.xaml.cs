/*
 * Edits the theme and the database and SMTP settings. The radio buttons and the two number boxes
 * are filled in the constructor, and each valid number change is written to the shared settings at
 * once.
 */
using LightInject;
using Microsoft.UI.Xaml.Controls;
using QuadaRel.Core.Helpers;
using QuadaRel.Core.Services;
using QuadaRel.ViewModels;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace QuadaRel.Views
{
    /// <summary>
    /// Theme and version through SettingsViewModel; the DB and SMTP fields edit the container's
    /// ISettingsProvider in place, which keeps them in the app's LocalSettings.
    /// </summary>
    public sealed partial class SettingsPage : Page
    {
        public SettingsViewModel ViewModel { get; } = new SettingsViewModel();
        /// <summary>
        /// This is the instance App registered, so a change here reaches every service that reads
        /// it.
        /// </summary>
        public ISettingsProvider Settings { get; } = IoC_Manager.ServiceContainer.GetInstance<ISettingsProvider>();

        public SettingsPage()
        {
            this.InitializeComponent();
            // The radio buttons start from the theme the view model reports.
            rb_Light.IsChecked = ViewModel.ElementTheme == ElementTheme.Light;
            rb_Dark.IsChecked = ViewModel.ElementTheme == ElementTheme.Dark;
            rb_Default.IsChecked = ViewModel.ElementTheme == ElementTheme.Default;
            nb_BookingsMaxAge.Value = Settings.Db_BookingsMaxAge;
            nb_SmtpPort.Value = Settings.SMTP_Port;
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            await ViewModel.InitializeAsync();
        }

        private void nb_BookingsMaxAge_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            // A cleared box gives NaN, which is ignored, so the setting keeps its last value.
            // Other values are cut toward zero, so 12.9 becomes 12.
            if (!double.IsNaN(sender.Value)) Settings.Db_BookingsMaxAge = (int)sender.Value;
        }

        private void nb_SmtpPort_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            // The same NaN rule and truncation apply to the SMTP port.
            if (!double.IsNaN(sender.Value)) Settings.SMTP_Port = (int)sender.Value;
        }
    }
}
