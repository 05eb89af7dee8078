/*
 * Loads the suppliers matching SearchText from the supplier service and copies them into the one
 * Source collection the page binds to, so the binding keeps the same collection across reloads. A
 * failing load shows a message dialog instead of throwing.
 */
using QuadaRel.Core.Helpers;
using QuadaRel.Core.Models;
using QuadaRel.Core.Services;
using LightInject;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI.Popups;

namespace QuadaRel.ViewModels
{
    /// <summary>
    /// Made like MemberViewModel: one Source instance, rewritten in place on each load.
    /// </summary>
    public class SupplierViewModel : ObservableObject
    {
        public string SearchText { get; set; }
        private readonly ISupplierService supplierService = IoC_Manager.ServiceContainer.GetInstance<ISupplierService>();
        public ObservableCollection<SupplierModel> Source { get; set; } = new ObservableCollection<SupplierModel>();

        public async Task LoadDataAsync()
        {
            try
            {
                var Items = (await supplierService.GetAllSuppliersAsync(SearchText)).ToList();
                var oldItems = Source.Count;
                var newItems = Items.Count;
                // Replaces the shared positions one by one, then adds the surplus new items or
                // removes the surplus old ones. With 3 old and 5 new, positions 0–2 are replaced
                // and 3 and 4 are added; with 5 old and 2 new, 0–1 are replaced and 4, 3 and 2 are
                // removed.
                for (int i = 0; i < Math.Min(oldItems, newItems); i++)
                {
                    // Inserting first and then removing the old item, which is now at i+1, swaps
                    // the item in place.
                    Source.Insert(i, Items[i]);
                    Source.RemoveAt(i + 1);
                }
                for (int i = oldItems; i < newItems; i++)
                {
                    Source.Add(Items[i]);
                }
                // Runs from the end, so each removal leaves the lower indices unchanged; an empty
                // result removes every old item.
                for (int i = oldItems - 1; i >= newItems; i--)
                {
                    Source.RemoveAt(i);
                }
            }
            catch (Exception e)
            {
                // The dialog is not awaited, so the method returns while it is still open.
                _ = new MessageDialog("Es konnten keine Daten ausgelesen werden. Möglicherweise sind die Anmeldedaten nicht korrekt." + Environment.NewLine + $"{e}", "Fehler").ShowAsync();
            }
        }
    }
}
