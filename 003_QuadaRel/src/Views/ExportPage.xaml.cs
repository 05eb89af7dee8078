/*
 * Runs three exports for the period set in the two date pickers: a CSV written to a file the user
 * saves, a PDF statement per member handed to the export service, and a member-list PDF saved to a
 * file. The templates are read from the app package and passed on as text. The statements'
 * progress comes back through the service's event and drives the progress bar. A cancelled save
 * picker ends the action without a message, and any failure shows the exception in a dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml.Controls;

using LightInject;

using QuadaRel.Core.Helpers;
using QuadaRel.Core.Others;
using QuadaRel.Core.Services;

namespace QuadaRel.Views
{
    /// <summary>
    /// The exports of the period between the two dates; the PDF templates are the HTML files in the
    /// app's Assets.
    /// </summary>
    public sealed partial class ExportPage : Page
    {
        private IExportService exportService = IoC_Manager.ServiceContainer.GetInstance<IExportService>();
        private IMemberService memberService = IoC_Manager.ServiceContainer.GetInstance<IMemberService>();

        public ExportPage()
        {
            this.InitializeComponent();
            // Subscribed once per page instance, to receive the PDF statements' progress.
            exportService.PdfExportStatusUpdate += ExportService_PdfExportStatusUpdate;
        }

        /// <summary>
        /// Keeps only the calendar date of the picker, so the period boundaries carry no time of
        /// day.
        /// </summary>
        private DateTime StartDate => dp_Start.Date.Date;
        private DateTime EndDate => dp_End.Date.Date;

        public async Task BtnCsvExport_Click()
        {
            try
            {
                // Suggests a file name built from both dates in year.month.day form and offers
                // only the .csv type.
                var file = await PickSaveFileAsync($"Vereinsflieger {StartDate:yyyy.MM.dd} - {EndDate:yyyy.MM.dd}", "CSV", ".csv");
                if (file == null) return;
                using (var stream = await file.OpenStreamForWriteAsync())
                {
                    // Truncates a file that is being overwritten, so a shorter export leaves no
                    // old bytes behind its end.
                    stream.SetLength(0);
                    await exportService.GenerateCsvExport(StartDate, EndDate, stream);
                }
                await new MessageDialog("Der CSV-Export ist abgeschlossen.").ShowAsync();
            }
            catch (Exception ex)
            {
                await new MessageDialog($"Fehler beim CSV-Export: {ex}", "Fehler").ShowAsync();
            }
        }

        public async Task BtnPdfExport_Click()
        {
            try
            {
                // Members are fetched through the export query for the same period, which also
                // fills their per-member counts.
                var members = (await memberService.GetAllMembersAsyncForExport(StartDate, EndDate)).ToList();
                await exportService.GeneratePdfExportAsync(members, await ReadTemplateAsync("PdfExportTemplate.html"), StartDate, EndDate);
                await new MessageDialog("Die PDF-Abrechnungen sind versendet.").ShowAsync();
            }
            catch (Exception ex)
            {
                await new MessageDialog($"Fehler beim PDF-Export: {ex}", "Fehler").ShowAsync();
            }
        }

        public async Task BtnMemberExport_Click()
        {
            try
            {
                var file = await PickSaveFileAsync("Mitgliederliste", "PDF", ".pdf");
                if (file == null) return;
                var members = (await memberService.GetAllMembersAsync()).ToList();
                using (var stream = await file.OpenStreamForWriteAsync())
                {
                    // The same truncation as for the CSV file.
                    stream.SetLength(0);
                    await exportService.GeneratePdfMemberExportAsync(members, await ReadTemplateAsync("PdfMemberExportTemplate.html"), stream);
                }
                await new MessageDialog("Die Mitgliederliste ist gespeichert.").ShowAsync();
            }
            catch (Exception ex)
            {
                await new MessageDialog($"Fehler beim Export der Mitgliederliste: {ex}", "Fehler").ShowAsync();
            }
        }

        /// <summary>
        /// The export raises its progress on a pool thread, so the bar is updated on the UI thread.
        /// </summary>
        private async void ExportService_PdfExportStatusUpdate(object sender, PdfExportStatusEventArgs e)
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // Maximum is set before Value, so a count above the old maximum is not capped to
                // it.
                pb_Export.Maximum = e.TotalMembersCount;
                pb_Export.Value = e.ProcessedMembersCount;
            });
        }

        /// <summary>
        /// Returns null when the user cancels; every caller returns on null.
        /// </summary>
        private static async Task<StorageFile> PickSaveFileAsync(string fileName, string typeName, string extension)
        {
            var picker = new FileSavePicker { SuggestedStartLocation = PickerLocationId.DocumentsLibrary, SuggestedFileName = fileName };
            picker.FileTypeChoices.Add(typeName, new List<string> { extension });
            return await picker.PickSaveFileAsync();
        }

        private static async Task<string> ReadTemplateAsync(string name)
        {
            // The ms-appx scheme points into the installed package, so the templates ship with the
            // app.
            var file = await StorageFile.GetFileFromApplicationUriAsync(new Uri("ms-appx:///Assets/" + name));
            return await FileIO.ReadTextAsync(file);
        }
    }
}
