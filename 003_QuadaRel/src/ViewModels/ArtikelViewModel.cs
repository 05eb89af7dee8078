/*
 * Loads articles from the article service, filtered by SearchText, and copies them into the bound
 * Source collection position by position. If loading fails, it shows an error dialog and waits for
 * it to close.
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
    public class ArtikelViewModel : ObservableObject
    {
        /// <summary>
        /// The service is resolved from the shared container when the view model is constructed,
        /// not when data is first loaded.
        /// </summary>
        private readonly IArtikelService artikelService = IoC_Manager.ServiceContainer.GetInstance<IArtikelService>();
        public ObservableCollection<ArtikelModel> Source { get; set; } = new ObservableCollection<ArtikelModel>();
        public string SearchText { get; set; }

        public ArtikelViewModel() { }

        public async Task LoadDataAsync()
        {
            try
            {
                // SearchText is read at call time, so set it before each reload. Any exception
                // thrown here or in the updates below lands in the catch and is shown with its
                // full text.
                var Items = (await artikelService.GetAllArtikelAsync(SearchText)).ToList();
                if(Items != null)
                {
                    var oldItems = Source.Count;
                    var newItems = Items.Count;
                    // Each shared index is overwritten by inserting the new item and removing the
                    // old one it pushed to i + 1. For example, with 3 old and 5 new items, slots 0
                    // to 2 are replaced and the next loop appends 3 and 4.
                    for (int i = 0; i < Math.Min(oldItems, newItems); i++)
                    {
                        Source.Insert(i, Items[i]);
                        Source.RemoveAt(i + 1);
                    }
                    for (int i = oldItems; i < newItems; i++)
                    {
                        Source.Add(Items[i]);
                    }
                    for (int i = oldItems - 1; i >= newItems; i--)
                    {
                        Source.RemoveAt(i);
                    }
                }
                else
                {
                    await new MessageDialog("Es konnten keine Daten ausgelesen werden. Möglicherweise sind die Anmeldedaten nicht korrekt.", "Fehler").ShowAsync();
                }
            }
            catch (Exception e)
            {
                await new MessageDialog("Es konnten keine Daten ausgelesen werden. Möglicherweise sind die Anmeldedaten nicht korrekt." + Environment.NewLine + $"{e}", "Fehler").ShowAsync();
            }
        }
    }
}
