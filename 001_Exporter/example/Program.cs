/*
 * Exports one small chat table to CSV and XLS and one chat transcript to PDF, as a host program
 * would. It builds a three-column DataTable, writes it as CSV, then appends one more row to the
 * same file, and writes the table as XLS. It builds the PDF through a fixed order of calls: start,
 * session header, messages, end, then watermark. Output goes to the folder named by the first
 * argument, or to out when there is none, and Main creates that folder first.
 */
using System;
using System.Data;
using System.IO;
using Exporter;

namespace ExporterExample
{
    // Plays the host program: exports a small chat table to CSV and XLS, then a chat transcript to PDF.
    class Program
    {
        static void Main(string[] args)
        {
            // With no arguments, out is a relative path, so the files land under the current
            // working directory.
            var dir = args.Length > 0 ? args[0] : "out";
            Directory.CreateDirectory(dir);
            var table = new DataTable();
            table.Columns.Add("Time");
            table.Columns.Add("Sender");
            table.Columns.Add("Message");
            table.Rows.Add("2024/01/02 10:00", "Anna", "Hello, how are you?");
            // The CRLF inside the message exercises the CSV writer's cleaning; the tests show a
            // line break becoming a space.
            table.Rows.Add("2024/01/02 10:01", "Me", "Fine\r\nthanks");

            var csv = Path.Combine(dir, "chat.csv");
            CsvExporterHelper.Instance.GenerateCsv(table, csv);
            // Clone copies the columns but not the rows, so the appended table holds only the one
            // new row.
            var more = table.Clone();
            more.Rows.Add("2024/01/02 10:02", "Anna", "See you");
            CsvExporterHelper.Instance.AppendCsvFile(more, csv);
            Console.WriteLine("CSV: " + csv);

            var xls = Path.Combine(dir, "chat.xls");
            ExcelExporterHelper.Instance.GenerateExcel(table, xls);
            Console.WriteLine("XLS: " + xls);

            var pdf = PDFExporterHelper.Instance;
            pdf.StartGeneratePDF(dir, "chat", "Chat with Anna", "Chat export", "Page footer");
            pdf.AddSessionHeaderInfo("Session started 2024/01/02 10:00");
            pdf.AddTextMessage(new PdfDataModel { Content = "Hello, how are you?", Date = new DateTime(2024, 1, 2, 10, 0, 0), Name = "Anna" });
            pdf.AddTextMessage(new PdfDataModel { Content = "Fine, thanks!", Date = new DateTime(2024, 1, 2, 10, 1, 0), IsRight = true });
            pdf.EndGeneratePDF();
            pdf.AddWhaterMark();
            Console.WriteLine("PDF: " + Path.Combine(dir, "chat.pdf"));
        }
    }
}
