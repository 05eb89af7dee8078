/*
 * Pulls members matching SearchText from the member service and copies them into Source in order.
 * It reuses the existing collection so bound lists update through its change events, and load
 * errors open a dialog.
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
    public class MemberViewModel : ObservableObject
    {
        public string SearchText { get; set; }
        private readonly IMemberService memberService = IoC_Manager.ServiceContainer.GetInstance<IMemberService>();
        public ObservableCollection<MemberModel> Source { get; set; } = new ObservableCollection<MemberModel>();

        public MemberViewModel() { }

        public async Task LoadDataAsync()
        {
            try
            {
                // Any exception from this awaited call or from the updates below is caught and
                // displayed with the exception text appended on a new line.
                var Items = (await memberService.GetAllMembersAsync(SearchText)).ToList();
                if (Items != null)
                {
                    var oldItems = Source.Count;
                    var newItems = Items.Count;
                    // For example, 4 old and 2 new items give two in-place replacements here, no
                    // appends, then removal of indices 3 and 2 in the last loop.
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
                    // The dialog task is discarded, so LoadDataAsync completes without waiting for
                    // the user to close it.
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
