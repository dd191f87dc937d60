/*
 * Checks the CSV, XLS and PDF exporters by writing real files into a temporary folder for each
 * test. The constructor creates the folder and Dispose deletes it with everything in it. Each test
 * reads the output back to check both the content and the failure paths. For CSV it reads raw
 * bytes, for XLS it reopens the workbook with NPOI, and for PDF it reads the page content stream
 * with iTextSharp. The failure paths are a missing file, an over-long cell, a folder blocking the
 * output name and a locked PDF.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Exporter;
using iTextSharp.text.pdf;
using NPOI.HSSF.UserModel;
using Xunit;

namespace Exporter.Tests
{
    // One class, so the shared helper instances are never used by two tests at once.
    public class ExporterTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps every test instance's folder apart, and xUnit builds a new instance per
        /// test, so each test starts with an empty folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "exp" + Guid.NewGuid().ToString("N"));

        public ExporterTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Each Text cell holds a comma and a CRLF, the two characters the CSV writer must
        /// neutralise; row i gives n{i} and a,b CRLF c{i}.
        /// </summary>
        static DataTable Table(int rows)
        {
            var t = new DataTable();
            t.Columns.Add("Name");
            t.Columns.Add("Text");
            for (int i = 0; i < rows; i++) t.Rows.Add("n" + i, "a,b\r\nc" + i);
            return t;
        }

        [Fact]
        public void Csv_WritesHeaderAndCleanedTabbedCellsWithBom()
        {
            var csv = Path.Combine(dir, "a.csv");
            CsvExporterHelper.Instance.GenerateCsv(Table(1), csv);
            var bytes = File.ReadAllBytes(csv);
            // The first three bytes must be the UTF-8 byte order mark.
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, new[] { bytes[0], bytes[1], bytes[2] });
            // Data cells get a leading tab, commas become semicolons and CRLF becomes a space, so
            // a,b CRLF c0 reads a;b c0; the header row gets no tabs.
            Assert.Equal("Name,Text\r\n\tn0,\ta;b c0\r\n", Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3));
        }

        [Fact]
        public void CsvAppend_AddsRowsOnlyAndSkipsMissingFile()
        {
            var csv = Path.Combine(dir, "a.csv");
            CsvExporterHelper.Instance.GenerateCsv(Table(1), csv);
            CsvExporterHelper.Instance.AppendCsvFile(Table(2), csv);
            // Append adds rows only, with no second header: one row from GenerateCsv then two
            // appended, and the final CRLF leaves an empty last element after Split.
            Assert.Equal(new[] { "Name,Text", "\tn0,\ta;b c0", "\tn0,\ta;b c0", "\tn1,\ta;b c1", "" },
                File.ReadAllText(csv).Split(new[] { "\r\n" }, StringSplitOptions.None));
            var missing = Path.Combine(dir, "none.csv");
            // Appending to a file that does not exist does nothing rather than creating it.
            CsvExporterHelper.Instance.AppendCsvFile(Table(1), missing);
            Assert.False(File.Exists(missing));
        }

        [Fact]
        public void Excel_WritesHeaderAndRowsAndLeavesExistingFile()
        {
            var xls = Path.Combine(dir, "a.xls");
            ExcelExporterHelper.Instance.GenerateExcel(Table(2), xls);
            using (var f = File.OpenRead(xls))
            {
                var sheet = new HSSFWorkbook(f).GetSheet("Sheet1");
                Assert.Equal("Text", sheet.GetRow(0).GetCell(1).StringCellValue);
                Assert.Equal("n1", sheet.GetRow(2).GetCell(0).StringCellValue);
                // LastRowNum is zero-based: the header at row 0 plus two data rows gives 2.
                Assert.Equal(2, sheet.LastRowNum);
            }
            // The second export must leave an existing target untouched rather than overwrite it.
            File.WriteAllText(xls, "old");
            ExcelExporterHelper.Instance.GenerateExcel(Table(1), xls);
            Assert.Equal("old", File.ReadAllText(xls));
            // A cell past the .xls text limit fails the export: no half-written workbook is left.
            var big = Table(1);
            // 40000 characters is past the 32767-character cell limit of the .xls format.
            big.Rows.Add("long", new string('x', 40000));
            var broken = Path.Combine(dir, "b.xls");
            Assert.ThrowsAny<Exception>(() => ExcelExporterHelper.Instance.GenerateExcel(big, broken));
            Assert.False(File.Exists(broken));
        }

        [Fact]
        public void Excel_SplitsPastSheetLimitWithEveryRowOnce()
        {
            var t = new DataTable();
            t.Columns.Add("N");
            // 65536 data rows plus the header exceed the 65536 rows one .xls sheet holds, so the
            // export must spill onto a second sheet.
            for (int i = 0; i < 65536; i++) t.Rows.Add(i);
            var xls = Path.Combine(dir, "big.xls");
            ExcelExporterHelper.Instance.GenerateExcel(t, xls);
            var seen = new HashSet<string>();
            using (var f = File.OpenRead(xls))
            {
                var book = new HSSFWorkbook(f);
                // Only the names of the first two sheets are checked, as the exporter produces
                // them.
                Assert.Equal(new[] { "Sheet10", "Sheet11" }, new[] { book.GetSheetName(0), book.GetSheetName(1) });
                for (int s = 0; s < book.NumberOfSheets; s++)
                {
                    var sheet = book.GetSheetAt(s);
                    // Row 0 of each sheet is the header and is skipped; HashSet.Add returns false
                    // for a repeat, so a row written to both sheets fails here.
                    for (int r = 1; r <= sheet.LastRowNum; r++)
                        Assert.True(seen.Add(sheet.GetRow(r).GetCell(0).StringCellValue));
                }
            }
            // With the uniqueness check above, this count proves every row appears exactly once.
            Assert.Equal(65536, seen.Count);
        }

        /// <summary>
        /// Builds a two-message PDF in the required order; the file is the second StartGeneratePDF
        /// argument plus .pdf inside the given folder.
        /// </summary>
        string MakePdf()
        {
            var pdf = PDFExporterHelper.Instance;
            pdf.StartGeneratePDF(dir, "chat", "Title", "Head", "Foot");
            pdf.AddSessionHeaderInfo("Session");
            pdf.AddTextMessage(new PdfDataModel { Content = "Hi there", Name = "Anna", Date = new DateTime(2024, 1, 2, 3, 4, 0) });
            pdf.AddTextMessage(new PdfDataModel { Content = "Hello back", IsRight = true, Date = new DateTime(2024, 1, 2, 3, 5, 0) });
            pdf.EndGeneratePDF();
            return Path.Combine(dir, "chat.pdf");
        }

        /// <summary>
        /// Decodes page 1's raw content stream as Windows-1252 so literal text operators such as
        /// (Title) can be searched as plain strings.
        /// </summary>
        static string Page(PdfReader r) => Encoding.GetEncoding(1252).GetString(r.GetPageContent(1));

        [Fact]
        public void Pdf_WritesChatWithHeaderFooterAndBubbles()
        {
            var file = MakePdf();
            // Building the PDF also creates a media folder beside it.
            Assert.True(Directory.Exists(Path.Combine(dir, "media")));
            var reader = new PdfReader(file);
            var page = Page(reader);
            reader.Close();
            foreach (var text in new[] { "(Title)", "(Head)", "(Foot)", "(Session)", "(2024/01/02 03:04)", "(Anna)", "(Hi there)", "(Hello back)" })
                Assert.Contains(text, page);
            // Fill colours are RGB fractions of 255: 0.94118 is 240, giving 240,240,240 for
            // received messages, and the sent colour is 210,246,203.
            Assert.Contains("0.94118 0.94118 0.94118 rg", page); // grey received bubble
            Assert.Contains("0.82353 0.96471 0.79608 rg", page); // green sent bubble
            // A folder named busy.pdf occupies the output path, so starting a PDF with that name
            // must throw.
            Directory.CreateDirectory(Path.Combine(dir, "busy.pdf"));
            Assert.ThrowsAny<Exception>(() => PDFExporterHelper.Instance.StartGeneratePDF(dir, "busy", "T", "H", "F"));
        }

        [Fact]
        public void Watermark_TilesPlaceholderAndFailsOnMissingFiles()
        {
            var pdf = PDFExporterHelper.Instance;
            var file = MakePdf();
            // A missing watermark image gives false instead of an exception.
            Assert.False(pdf.PDFWatermark(Path.Combine(dir, "none.png")));
            var png = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skin", "Default", "watermark.png");
            Assert.True(pdf.PDFWatermark(png));
            var reader = new PdfReader(file);
            // A Do operator in the page content shows an image XObject was drawn onto the page.
            Assert.Contains(" Do", Page(reader));
            reader.Close();
            // A PDF the stamper refuses (locked by an owner password) stays as it was.
            using (var locked = new MemoryStream())
            {
                // Only an owner password with zero permissions, so a stamper opened without that
                // password cannot change the file.
                PdfEncryptor.Encrypt(new PdfReader(File.ReadAllBytes(file)), locked, null, Encoding.ASCII.GetBytes("owner"), 0, true);
                File.Delete(file);
                File.WriteAllBytes(file, locked.ToArray());
            }
            var before = File.ReadAllBytes(file);
            Assert.ThrowsAny<Exception>(() => pdf.PDFWatermark(png));
            // The failed watermark must leave the file byte-for-byte as it was.
            Assert.Equal(before, File.ReadAllBytes(file));
            File.Delete(file);
            // With the PDF itself gone, watermarking returns false.
            Assert.False(pdf.PDFWatermark(png));
        }
    }
}
