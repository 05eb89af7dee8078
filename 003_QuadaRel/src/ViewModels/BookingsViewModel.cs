/*
 * Fetches bookings using the hide-exported flag and the chosen sorting, then updates the existing
 * Source collection in place so bound views see item-level changes. Failures raise an error dialog
 * that is started but not awaited.
 */
using QuadaRel.Core.Helpers;
using QuadaRel.Core.Models;
using QuadaRel.Core.Services;
using QuadaRel.Services;
using LightInject;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI.Popups;

namespace QuadaRel.ViewModels
{
    public class BookingsViewModel : ObservableObject
    {
        private readonly IBookingsService bookingsService = IoC_Manager.ServiceContainer.GetInstance<IBookingsService>();
        /// <summary>
        /// HideExportedBookings and SelectedSorting are passed to the service on each LoadDataAsync
        /// call. These auto-properties raise no change notification, so changing them does not
        /// reload anything by itself.
        /// </summary>
        public bool HideExportedBookings { get; set; } = false;
        public bool CheckPDFBookings { get; set; } = false;
        public string SelectedSorting { get; set; }
        public ObservableCollection<BookingModel> Source { get; set; } = new ObservableCollection<BookingModel>();

        public BookingsViewModel()
        {
            
        }

        public async Task LoadDataAsync()
        {
            try
            {
                var Items = (await bookingsService.GetAllBookingsAsync(HideExportedBookings, SelectedSorting)).ToList();
                if (Items != null)
                {
                    var oldItems = Source.Count;
                    var newItems = Items.Count;
                    // In this replace pass, after Insert(i) the previous item sits at i + 1 and is
                    // removed. The count stays constant while slot i takes Items[i].
                    for (int i = 0; i < Math.Min(oldItems, newItems); i++)
                    {
                        Source.Insert(i, Items[i]);
                        Source.RemoveAt(i + 1);
                    }
                    for (int i = oldItems; i < newItems; i++)
                    {
                        Source.Add(Items[i]);
                    }
                    // Surplus items are trimmed from the end downward so lower indices stay valid.
                    // For example, 5 old and 2 new items remove indices 4, then 3, then 2.
                    for (int i = oldItems - 1; i >= newItems; i--)
                    {
                        Source.RemoveAt(i);
                    }
                }
                else
                {
                    _ = new MessageDialog("Es konnten keine Daten ausgelesen werden. Möglicherweise sind die Anmeldedaten nicht korrekt.", "Fehler").ShowAsync();
                }
            }
            catch (Exception e)
            {
                _ = new MessageDialog("Es konnten keine Daten ausgelesen werden. Möglicherweise sind die Anmeldedaten nicht korrekt." + Environment.NewLine + $"{e}", "Fehler").ShowAsync();
            }
        }
    }
}
