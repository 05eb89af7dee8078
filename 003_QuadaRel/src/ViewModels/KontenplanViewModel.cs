/*
 * Loads accounts from the account service, filtered by SearchText, and reconciles them into Source
 * without replacing the collection object. Errors are reported in a dialog that includes the
 * exception text.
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
    public class KontenplanViewModel : ObservableObject
    {
        /// <summary>
        /// The property is getter-only, so the collection instance is fixed for the view model's
        /// lifetime. LoadDataAsync must therefore change its contents rather than assign a new
        /// collection.
        /// </summary>
        public ObservableCollection<AccountModel> Source { get; } = new ObservableCollection<AccountModel>();
        private readonly IAccountService accountService = IoC_Manager.ServiceContainer.GetInstance<IAccountService>();
        public KontenplanViewModel()
        {
        }

        public async Task LoadDataAsync()
        {
            try
            {
                var Items = (await accountService.GetAllAccountsAsync(SearchText)).ToList();
                if (Items != null)
                {
                    var oldItems = Source.Count;
                    var newItems = Items.Count;
                    // The shared prefix is updated slot by slot. The next loop appends when the
                    // new list is longer, and the one after removes the tail when it is shorter,
                    // leaving Source equal to Items in order.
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
                    _ = new MessageDialog("Es konnten keine Daten ausgelesen werden. Möglicherweise sind die Anmeldedaten nicht korrekt.", "Fehler").ShowAsync();
                }
            }
            catch (Exception e)
            {
                _ = new MessageDialog("Es konnten keine Daten ausgelesen werden. Möglicherweise sind die Anmeldedaten nicht korrekt." + Environment.NewLine + $"{e}", "Fehler").ShowAsync();
            }
        }

        /// <summary>
        /// Read when LoadDataAsync starts; a null or empty value is passed to the service
        /// unchanged.
        /// </summary>
        public string SearchText { get; set; }
    }
}
