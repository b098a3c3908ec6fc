// Stand-in for the Lexware Office public REST API: writes the PDF file of an invoice or credit note (a small hand-written PDF 1.4).

using System.Globalization;
using System.Text;

namespace LexwareApi;

/// <summary>
/// Writes a one-page PDF 1.4 with plain text lines
/// </summary>
public static class PdfWriter
{
    #region Utilities

    /// <summary>
    /// Escapes a text for a PDF string literal (WinAnsi, characters outside Latin-1 become "?")
    /// </summary>
    private static string Escape(string text)
    {
        var builder = new StringBuilder();

        foreach (var character in text ?? string.Empty)
        {
            if (character is '\\' or '(' or ')')
                builder.Append('\\').Append(character);
            else if (character < ' ')
                builder.Append(' ');
            else
                builder.Append(character > 'ÿ' ? '?' : character);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Formats an amount the German way (1.234,56)
    /// </summary>
    public static string FormatAmount(decimal? amount)
    {
        return (amount ?? 0).ToString("#,##0.00", CultureInfo.InvariantCulture)
            .Replace(",", "_").Replace(".", ",").Replace("_", ".");
    }

    #endregion

    #region Methods

    /// <summary>
    /// Writes the PDF of a sales voucher
    /// </summary>
    /// <param name="title">Document title, e.g. "Rechnung"</param>
    /// <param name="companyName">Issuing company</param>
    /// <param name="voucher">Sales voucher</param>
    /// <returns>PDF bytes</returns>
    public static byte[] Write(string title, string companyName, SalesVoucher voucher)
    {
        var lines = new List<(int Size, string Text)>
        {
            (10, companyName),
            (18, $"{title} {voucher.VoucherNumber}"),
            (10, $"Datum: {voucher.VoucherDate?[..Math.Min(10, voucher.VoucherDate.Length)]}"),
            (10, voucher.Address?.Name ?? string.Empty),
            (10, string.Join(" ", new[] { voucher.Address?.Street, voucher.Address?.Zip, voucher.Address?.City, voucher.Address?.CountryCode }
                .Where(part => !string.IsNullOrWhiteSpace(part)))),
            (10, string.Empty)
        };

        // Only the first 30 line items are written, all on the one page, so a longer voucher loses
        // the rest of its items in this stub, unlike a document Lexware Office renders, which
        // lists every item of the voucher.
        foreach (var item in (voucher.LineItems ?? new List<LexwareLineItem>()).Take(30))
        {
            lines.Add((10, item.UnitPrice == null
                ? item.Name
                : $"{item.Quantity ?? 1:0.##} x {item.Name}: {FormatAmount(item.LineItemAmount)} {voucher.TotalPrice?.Currency}"));
        }

        lines.Add((10, string.Empty));
        lines.Add((10, $"Netto: {FormatAmount(voucher.TotalPrice?.TotalNetAmount)} {voucher.TotalPrice?.Currency}"));
        lines.Add((10, $"Steuer: {FormatAmount(voucher.TotalPrice?.TotalTaxAmount)} {voucher.TotalPrice?.Currency}"));
        lines.Add((14, $"Gesamtbetrag: {FormatAmount(voucher.TotalPrice?.TotalGrossAmount)} {voucher.TotalPrice?.Currency}"));
        lines.Add((8, string.Empty));
        lines.Add((8, "Erstellt vom Lexware-Office-Stand-in (kein echtes Dokument)."));

        var content = new StringBuilder();
        var y = 800;
        foreach (var (size, text) in lines)
        {
            // Every line starts at x 56 and goes 8 points further down than its font size, with no
            // page break, so text that runs off the page bottom is not carried onto a second page.
            content.Append(CultureInfo.InvariantCulture, $"BT /F1 {size} Tf 56 {y} Td ({Escape(text)}) Tj ET\n");
            y -= size + 8;
        }

        var stream = Encoding.Latin1.GetBytes(content.ToString());
        var objects = new List<byte[]>
        {
            Encoding.ASCII.GetBytes("<< /Type /Catalog /Pages 2 0 R >>"),
            Encoding.ASCII.GetBytes("<< /Type /Pages /Kids [3 0 R] /Count 1 >>"),
            Encoding.ASCII.GetBytes("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>"),
            Encoding.ASCII.GetBytes("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"),
            Encoding.ASCII.GetBytes($"<< /Length {stream.Length} >>\nstream\n").Concat(stream).Concat(Encoding.ASCII.GetBytes("endstream")).ToArray()
        };

        using var output = new MemoryStream();

        void Write(string text) => output.Write(Encoding.ASCII.GetBytes(text));

        Write("%PDF-1.4\n");
        output.Write(new byte[] { (byte)'%', 0xE2, 0xE3, 0xCF, 0xD3, (byte)'\n' });

        var offsets = new List<long>();
        for (var index = 0; index < objects.Count; index++)
        {
            offsets.Add(output.Position);
            Write($"{index + 1} 0 obj\n");
            output.Write(objects[index]);
            Write("\nendobj\n");
        }

        var xref = output.Position;
        Write($"xref\n0 {objects.Count + 1}\n");
        Write("0000000000 65535 f \n");
        foreach (var offset in offsets)
            Write($"{offset:D10} 00000 n \n");

        Write($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");

        return output.ToArray();
    }

    #endregion
}
