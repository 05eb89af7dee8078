/*
 * Shows the bookings list and opens the matching edit dialog for a new sale, a new purchase or a
 * double-tapped row; each dialog gets the view model. Deleting goes booking by booking through the
 * bookings service and then reloads the list. Every handler except the navigation one turns an
 * exception into an error dialog.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI.Popups;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

using LightInject;

using QuadaRel.Core.Helpers;
using QuadaRel.Core.Models;
using QuadaRel.Core.Services;
using QuadaRel.Dialogs;
using QuadaRel.Helpers;
using QuadaRel.ViewModels;

namespace QuadaRel.Views
{
    public sealed partial class BookingsPage : Page
    {
        public BookingsViewModel ViewModel { get; } = new BookingsViewModel();
        private IBookingsService bookingsService = IoC_Manager.ServiceContainer.GetInstance<IBookingsService>();
        private ITaxService taxService = IoC_Manager.ServiceContainer.GetInstance<ITaxService>();

        public BookingsPage()
        {
            this.InitializeComponent();
        }

        protected override async void OnNavigatedTo(Windows.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The list loads on each navigation to the page, so returning to it shows current
            // data.
            await ViewModel.LoadDataAsync();
        }

        public async Task BtnVerkauf_Click()
        {
            await new VerkaufsDialog(ViewModel, null).ShowAsync();
        }

        public async Task BtnEinkauf_Click()
        {
            await new EinkaufsDialog(ViewModel, null, null).ShowAsync();
        }

        /// <summary>
        /// Sales open in VerkaufsDialog; a purchase opens in EinkaufsDialog together with its related
        /// booking, each placed by its tax rate; every other type opens in EinkaufVerkaufDialog.
        /// </summary>
        private async void DataGridA_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        {
            try
            {
                // Takes the row's data context; a tap on something not bound to a BookingModel
                // throws here and ends in the error dialog.
                var booking = (BookingModel)((Windows.UI.Xaml.FrameworkElement)e.OriginalSource).DataContext;
                if (booking.BookingType == "Verkauf")
                {
                    await new VerkaufsDialog(ViewModel, booking).ShowAsync();
                }
                else if (booking.BookingType == "Einkauf")
                {
                    // The partner booking is looked up only among the loaded rows. If it is not
                    // loaded, related is null and is skipped below.
                    var related = ViewModel.Source.FirstOrDefault(b => b.TransactionID == booking.RelatedBookingId);
                    int lowTax = (await taxService.GetLowTax()).Value;
                    int highTax = (await taxService.GetHighTax()).Value;
                    BookingModel booking7 = null, booking19 = null;
                    // Each booking of the pair goes to the slot of its rate. With a low rate of 7
                    // and a high rate of 19, a 19 % booking whose partner has 7 % gives booking7 =
                    // partner and booking19 = booking. A rate matching neither leaves its slot
                    // null, and when both share a rate the partner wins.
                    foreach (var item in new[] { booking, related })
                    {
                        if (item?.MwSt == lowTax) booking7 = item;
                        else if (item?.MwSt == highTax) booking19 = item;
                    }
                    await new EinkaufsDialog(ViewModel, booking7, booking19).ShowAsync();
                }
                else
                {
                    await new EinkaufVerkaufDialog(ViewModel, booking).ShowAsync();
                }
            }
            catch (Exception ex)
            {
                await new MessageDialog($"Fehler beim editieren des Eintrags: {ex}", "Fehler").ShowAsync();
            }
        }

        /// <summary>
        /// The service leaves exported bookings in place, so the list is reloaded afterwards.
        /// </summary>
        public async Task DeleteButton_Click()
        {
            try
            {
                if (!await Confirm.DeleteAsync("Möchten Sie die Buchungen wirklich löschen?")) return;
                // The selection is copied first, so the loop does not walk the grid's live
                // selection.
                foreach (var booking in DataGridA.SelectedItems.Cast<BookingModel>().ToList())
                {
                    bookingsService.DeleteBooking(booking);
                }
                await ViewModel.LoadDataAsync();
            }
            catch (Exception ex)
            {
                await new MessageDialog($"Fehler beim Löschen: {ex}", "Fehler").ShowAsync();
            }
        }
    }
}
