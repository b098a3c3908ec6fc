// Stand-in for nopCommerce's Nop.Services.Common.PdfService, a plain stand-in for the PDF renderer:
// a small valid PDF 1.4 with one page and one text line that carries the order number and total.
using System.Globalization;
using System.Text;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;

namespace Nop.Services.Common;

/// <summary>
/// PDF service
/// </summary>
public partial class PdfService : IPdfService
{
    #region Utilities

    /// <summary>
    /// Escape a text for a PDF string literal: the characters PDF's standard fonts can show, with (, ) and \ escaped
    /// </summary>
    /// <param name="text">Text</param>
    /// <returns>Escaped text</returns>
    protected static string EscapePdfText(string text)
    {
        var builder = new StringBuilder();
        foreach (var character in text)
        {
            if (character is '(' or ')' or '\\')
                builder.Append('\\');

            builder.Append(character is >= ' ' and <= '~' ? character : '?');
        }

        return builder.ToString();
    }

    /// <summary>
    /// Build a one-page PDF document with one line of text
    /// </summary>
    /// <param name="text">Text line</param>
    /// <returns>PDF document</returns>
    protected static byte[] BuildPdf(string text)
    {
        var content = $"BT /F1 14 Tf 72 770 Td ({EscapePdfText(text)}) Tj ET";
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
            $"<< /Length {content.Length} >>\nstream\n{content}\nendstream",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
        };

        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }

        var xrefOffset = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xrefOffset}\n%%EOF\n");

        //every character is ASCII, so character offsets are byte offsets
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }

    #endregion

    #region Methods

    /// <summary>
    /// Write PDF invoice to the specified stream
    /// </summary>
    /// <param name="stream">Stream to save PDF</param>
    /// <param name="order">Order</param>
    /// <param name="language">Language; null to use a language used when placing an order</param>
    /// <param name="store">Store; null to use the order's store</param>
    /// <param name="vendor">Vendor to limit products; null to print all products. If specified, then totals won't be printed</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task PrintOrderToPdfAsync(Stream stream, Order order, Language language = null, Store store = null, Vendor vendor = null)
    {
        ArgumentNullException.ThrowIfNull(stream);
        ArgumentNullException.ThrowIfNull(order);

        var text = $"Order #{order.CustomOrderNumber}   Order total: {order.OrderTotal.ToString("0.00", CultureInfo.InvariantCulture)}";

        await stream.WriteAsync(BuildPdf(text));
    }

    #endregion
}
