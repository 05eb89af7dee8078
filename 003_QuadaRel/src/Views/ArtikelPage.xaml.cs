/*
 * Code-behind for a page that lists articles from ArtikelViewModel, loading them when the page is
 * navigated to. Adding and editing both open AddArtikelDialog with the same view model. Deleting
 * asks for confirmation, then deletes each selected article through the article service and
 * removes it from the view model's Source. Errors are reported in German MessageDialogs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.UI.Popups;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

using LightInject;

using QuadaRel.Core.Helpers;
using QuadaRel.Core.Models;
using QuadaRel.Core.Services;
using QuadaRel.Dialogs;
using QuadaRel.ViewModels;

namespace QuadaRel.Views
{
    public sealed partial class ArtikelPage : Page
    {
        public ArtikelViewModel ViewModel { get; } = new ArtikelViewModel();
        public BookingsViewModel bookingsViewModel { get; } = new BookingsViewModel();
        /// <summary>
        /// Resolved from the LightInject container when the page is constructed; DeleteButton_Click
        /// deletes articles through it.
        /// </summary>
        private IArtikelService artikelService = IoC_Manager.ServiceContainer.GetInstance<IArtikelService>();


        public ArtikelPage()
        {
            this.InitializeComponent();
        }




        protected override async void OnNavigatedTo(Windows.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            try
            {
                base.OnNavigatedTo(e);
                await ViewModel.LoadDataAsync();
            }
            catch (Exception ex)
            {
                MessageDialog dialog = new MessageDialog($"Fehler beim Anzeigen der Artikel: {ex}", "Fehler");
                // The dialog is started without awaiting, since OnNavigatedTo is async void and
                // cannot wait on it.
                _ = dialog.ShowAsync();
            }
        }






        public async Task BtnNewArticle_Click()
        {
            // Passes null where the double-tap handler passes the tapped row's model.
            AddArtikelDialog dialog       = new AddArtikelDialog(ViewModel, null);
            ContentDialogResult dialogRes = await dialog.ShowAsync();
        }



        private void DataGridA_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        {
            try
            {
                Windows.UI.Xaml.FrameworkElement fe = (Windows.UI.Xaml.FrameworkElement)e.OriginalSource;
                // The tapped element inherits the row's item as DataContext. If that is not an
                // ArtikelModel, the cast throws and the catch shows an error dialog.
                ArtikelModel editArtikel            = (ArtikelModel)fe.DataContext;

                AddArtikelDialog dialog = new AddArtikelDialog(ViewModel, editArtikel);
                _ = dialog.ShowAsync();
            }
            catch (Exception ex)
            {
                MessageDialog dialog = new MessageDialog($"Fehler beim editieren des Eintrags: {ex}", "Fehler");
                _ = dialog.ShowAsync();
            }
        }






        public async Task DeleteButton_Click()
        {
            try
            {
                MessageDialog dialog = new MessageDialog("Möchten Sie den Artikel wirklich löschen?");
                dialog.Commands.Add(new UICommand("Ja"));
                dialog.Commands.Add(new UICommand("Nein"));

                // Set the command that will be invoked by default
                dialog.DefaultCommandIndex = 0;

                // Set the command to be invoked when escape is pressed
                dialog.CancelCommandIndex = 1;

                var res = await dialog.ShowAsync();


                // Escape invokes command index 1 ("Nein") and Enter invokes index 0, so deletion
                // runs only on "Ja".
                if (res.Label == "Ja")
                {
                    List<ArtikelModel> selectedArtikel = new List<ArtikelModel>();

                    // Selected items are copied first so the loop below does not enumerate
                    // SelectedItems while removals from Source can change the selection.
                    foreach (ArtikelModel artikel in DataGridA.SelectedItems)
                    {
                        selectedArtikel.Add(artikel);
                    }

                    foreach (var item in selectedArtikel)
                    {
                        artikelService.DeleteArtikel(item);
                        ViewModel.Source.Remove(item);
                    }
                }
            }
            catch (Exception e)
            {
                // A database constraint failure is recognised only by the word "constraint"
                // appearing in the exception message, in any letter case.
                if (e.Message.ToUpper().Contains("CONSTRAINT"))
                {
                    MessageDialog dialog = new MessageDialog($"Der Artikel ist bereits in einer Buchung hinterlegt und kann demnach nicht gelöscht werden. Alle ausgewählten Artikel, die nicht in einer Buchung hinterlegt sind, wurden gelöscht.", "Fehler");
                    await dialog.ShowAsync();
                }
                else
                {
                    MessageDialog dialog = new MessageDialog($"Fehler beim Löschen: {e}", "Fehler");
                    await dialog.ShowAsync();
                }
            }
        }
    }
}
