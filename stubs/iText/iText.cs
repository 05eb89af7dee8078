// Stand-in for iText 7 pdfHTML (itext7 + itext7.pdfhtml), which no registry here serves.
// Only the members that QuadaRel's ExportService calls. It renders no HTML: it takes the HTML's
// text, one line per block or table row with the cells separated, lays it out on pages of the set
// size and writes a real PDF through PdfSharpCore.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using SharpDocument = PdfSharpCore.Pdf.PdfDocument;

namespace iText.Kernel.Geom
{
    public class PageSize
    {
        /// <summary>A3 in points (297 x 420 mm).</summary>
        public static readonly PageSize A3 = new PageSize(842, 1191);

        internal PageSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        internal double Width { get; }
        internal double Height { get; }
    }
}

namespace iText.Kernel.Pdf
{
    public class PdfWriter
    {
        public PdfWriter(Stream stream)
        {
            Stream = stream;
        }

        internal Stream Stream { get; }
        internal bool CloseStream { get; private set; } = true;

        public void SetCloseStream(bool closeStream)
        {
            CloseStream = closeStream;
        }
    }

    public class PdfDocument
    {
        public PdfDocument(PdfWriter writer)
        {
            Writer = writer;
        }

        internal PdfWriter Writer { get; }
        internal PageSize DefaultPageSize { get; private set; } = new PageSize(595, 842);

        public void SetDefaultPageSize(PageSize pageSize)
        {
            DefaultPageSize = pageSize;
        }
    }
}

namespace iText.Html2pdf
{
    public class ConverterProperties
    {
        /// <summary>
        /// Nothing to do here: the HTML arrives as a .NET string, so it needs no decoding.
        /// </summary>
        public void SetCharset(string charset)
        {
        }
    }

    public static class HtmlConverter
    {
        private const double Margin = 40;
        private const double FontSize = 10;
        private const double LineHeight = 14;

        /// <summary>
        /// Writes the HTML's text lines into the document's stream and closes the document, as
        /// iText does; the stream stays open when the writer was told so.
        /// </summary>
        public static void ConvertToPdf(string html, iText.Kernel.Pdf.PdfDocument pdfDocument, ConverterProperties converterProperties)
        {
            var size = pdfDocument.DefaultPageSize;
            var font = new XFont("Arial", FontSize, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
            var document = new SharpDocument();
            XGraphics graphics = null;
            double y = double.MaxValue;
            foreach (var line in TextLines(html))
            {
                if (y + LineHeight > size.Height - Margin)
                {
                    graphics?.Dispose();
                    var page = document.AddPage();
                    page.Width = XUnit.FromPoint(size.Width);
                    page.Height = XUnit.FromPoint(size.Height);
                    graphics = XGraphics.FromPdfPage(page);
                    y = Margin;
                }
                graphics.DrawString(line, font, XBrushes.Black, new XRect(Margin, y, size.Width - 2 * Margin, LineHeight), XStringFormats.TopLeft);
                y += LineHeight;
            }
            graphics?.Dispose();
            if (document.PageCount == 0) document.AddPage();
            document.Save(pdfDocument.Writer.Stream, pdfDocument.Writer.CloseStream);
        }

        /// <summary>
        /// The text of the HTML: one line per block element or table row, table cells joined by
        /// three spaces, white space folded, entities decoded, empty lines dropped.
        /// </summary>
        internal static IEnumerable<string> TextLines(string html)
        {
            var text = Regex.Replace(html, @"<(head|style|script)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"</t[dh]\s*>", "\t", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\s*/?>|</?(p|div|tr|table|h[1-6]|li|title)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            foreach (var line in text.Split('\n'))
            {
                var cells = line.Split('\t').Select(cell => WebUtility.HtmlDecode(cell).Trim()).Where(cell => cell.Length > 0);
                var joined = string.Join("   ", cells);
                if (joined.Length > 0) yield return joined;
            }
        }
    }
}
