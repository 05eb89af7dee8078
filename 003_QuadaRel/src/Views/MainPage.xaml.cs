/*
 * Main menu page: each click handler sends the Frame that hosts this page to one section page,
 * chosen by its type, and each visit is added to that Frame's back stack.
 */
using Windows.UI.Xaml.Controls;

namespace QuadaRel.Views
{
    public sealed partial class MainPage : Page
    {
        public MainPage()
        {
            // Loads the page's XAML and connects its named elements, so it must run before any of
            // them is used.
            this.InitializeComponent();
        }

        private void btn_Employees_Click(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // Navigiere zur MemberPage, wenn der Button geklickt wird
            this.Frame.Navigate(typeof(MemberPage));
        }

        private void btn_Bookings_Click (object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // No navigation parameter is passed, so the target page receives null as its
            // parameter.
            this.Frame.Navigate(typeof(BookingsPage));
        }

        private void btn_Article_Click(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            this.Frame.Navigate(typeof(ArtikelPage));
        }

        private void btn_Vedor_Click (object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            this.Frame.Navigate(typeof(SupplierPage));
        }

        private void btn_Accounts_Click(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            this.Frame.Navigate(typeof(KontenplanPage));
        }

        private void btn_Export_Click(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            this.Frame.Navigate(typeof(ExportPage));
        }

        private void btn_Settings_Click(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            this.Frame.Navigate(typeof(SettingsPage));
        }
    }
}
