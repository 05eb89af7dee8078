/*
 * Reports PDF export progress as the total member count and how many of them are done so far.
 */
namespace QuadaRel.Core.Others
{
    public class PdfExportStatusEventArgs
    {
        public int TotalMembersCount { get; }
        public int ProcessedMembersCount { get; }

        public PdfExportStatusEventArgs(int totalMembersCount, int processedMembersCount)
        {
            TotalMembersCount = totalMembersCount;
            ProcessedMembersCount = processedMembersCount;
        }
    }
}
