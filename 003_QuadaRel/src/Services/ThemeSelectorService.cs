using System;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.UI.Xaml;

namespace QuadaRel.Services
{
    /// <summary>
    /// The theme the user chose, kept in LocalSettings across starts.
    /// </summary>
    public static class ThemeSelectorService
    {
        private const string SettingsKey = "AppBackgroundRequestedTheme";

        public static ElementTheme Theme =>
            Enum.TryParse(ApplicationData.Current.LocalSettings.Values[SettingsKey] as string, out ElementTheme theme) ? theme : ElementTheme.Default;

        public static async Task SetThemeAsync(ElementTheme theme)
        {
            ApplicationData.Current.LocalSettings.Values[SettingsKey] = theme.ToString();
            await SetRequestedThemeAsync();
        }

        /// <summary>
        /// Applies the saved theme to the window's root element; App calls it at start.
        /// </summary>
        public static async Task SetRequestedThemeAsync()
        {
            if (Window.Current.Content is FrameworkElement rootElement)
            {
                rootElement.RequestedTheme = Theme;
            }
            await Task.CompletedTask;
        }
    }
}
