using QuadaRel.Core.Models;
using QuadaRel.Core.Others;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace QuadaRel.Core.Services
{
    public interface IExportService
    {
        /// <summary>
        /// Writes the Vereinsflieger rows of the period as CSV into the caller's stream.
        /// </summary>
        Task GenerateCsvExport(DateTime startDate, DateTime endDate, Stream stream);

        /// <summary>
        /// Writes the PDF for the given members into the caller's stream.
        /// </summary>
        Task GeneratePdfMemberExportAsync(List<MemberModel> members, string htmlTemplate, Stream stream);

        Task GeneratePdfExportAsync(List<MemberModel> members, string htmlTemplate, DateTime startDate, DateTime endDate);

        /// <summary>
        /// Raised with progress while a PDF export runs.
        /// </summary>
        event EventHandler<PdfExportStatusEventArgs> PdfExportStatusUpdate;
    }
}
