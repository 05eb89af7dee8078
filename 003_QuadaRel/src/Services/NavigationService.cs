using System;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Animation;

namespace QuadaRel.Services
{
    /// <summary>
    /// The app's root frame, set by App at launch.
    /// </summary>
    public static class NavigationService
    {
        public static Frame Frame { get; set; }

        public static bool Navigate(Type pageType, object parameter = null, NavigationTransitionInfo infoOverride = null)
        {
            return Frame.Navigate(pageType, parameter, infoOverride);
        }

        /// <summary>
        /// Goes back one page; false when the frame is at its first page.
        /// </summary>
        public static bool GoBack()
        {
            if (!Frame.CanGoBack) return false;
            Frame.GoBack();
            return true;
        }
    }
}
