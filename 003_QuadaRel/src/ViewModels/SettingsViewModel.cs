/*
 * Exposes the current theme, a command that switches it, and the app's version text for a settings
 * page. The theme is seeded from ThemeSelectorService at construction, while VersionDescription
 * stays empty until InitializeAsync is called.
 */
using QuadaRel.Helpers;
using QuadaRel.Services;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Toolkit.Mvvm.Input;
using System;
using System.Windows.Input;
using Windows.ApplicationModel;
using Windows.UI.Xaml;

namespace QuadaRel.ViewModels
{
    public class SettingsViewModel : ObservableObject
    {
        private ElementTheme _elementTheme = ThemeSelectorService.Theme;

        private string _versionDescription;

        private ICommand _switchThemeCommand;

        public ElementTheme ElementTheme
        {
            get { return _elementTheme; }

            // SetProperty raises PropertyChanged only when the value actually changes.
            set { SetProperty(ref _elementTheme, value); }
        }

        public string VersionDescription
        {
            get { return _versionDescription; }

            set { SetProperty(ref _versionDescription, value); }
        }

        public ICommand SwitchThemeCommand
        {
            get
            {
                // The command is created on first access and cached, so every caller shares one
                // instance.
                if (_switchThemeCommand == null)
                {
                    _switchThemeCommand = new RelayCommand<ElementTheme>(
                        async (param) =>
                        {
                            // The bound property is updated before awaiting the service call that
                            // applies the theme.
                            ElementTheme = param;
                            await ThemeSelectorService.SetThemeAsync(param);
                        });
                }

                return _switchThemeCommand;
            }
        }

        public SettingsViewModel()
        {
        }

        public async System.Threading.Tasks.Task InitializeAsync()
        {
            VersionDescription = GetVersionDescription();
            // This completes synchronously; the await only satisfies the async signature.
            await System.Threading.Tasks.Task.CompletedTask;
        }

        private string GetVersionDescription()
        {
            var appName = "AppDisplayName".GetLocalized();
            var package = Package.Current;
            var packageId = package.Id;
            var version = packageId.Version;

            return $"{appName} - {version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
        }
    }
}
