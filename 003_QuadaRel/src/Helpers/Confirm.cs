using System;
using System.Threading.Tasks;
using Windows.UI.Popups;

namespace QuadaRel.Helpers
{
    internal static class Confirm
    {
        /// <summary>
        /// Asks with "Ja" and "Nein" as ArtikelPage does; Escape answers "Nein".
        /// </summary>
        public static async Task<bool> DeleteAsync(string question)
        {
            var dialog = new MessageDialog(question);
            dialog.Commands.Add(new UICommand("Ja"));
            dialog.Commands.Add(new UICommand("Nein"));
            dialog.DefaultCommandIndex = 0;
            dialog.CancelCommandIndex = 1;
            return (await dialog.ShowAsync()).Label == "Ja";
        }
    }
}
