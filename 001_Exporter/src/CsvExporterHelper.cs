/*
 * Converts a DataTable into comma-separated text. GenerateCsv writes a header line of column names
 * and then one line per row, replacing the file. AppendCsvFile adds only row lines, and only to a
 * file that already exists. Both flatten cells the same way, so appended rows line up with a file
 * made from a table with the same columns.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Exporter
{
    public class CsvExporterHelper
    {
        private static CsvExporterHelper instance;

        /// <summary>
        /// Created on first access and reused after that; the class has no instance fields, so the
        /// instance is only a shared entry point.
        /// </summary>
        public static CsvExporterHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CsvExporterHelper();
                }
                return instance;
            }
        }
        private CsvExporterHelper()
        {
           
        }

        public void GenerateCsv(DataTable table, string csvFullName)
        {
            StringBuilder strBuilder;
            string str = string.Empty;
            try
            {
                strBuilder = new StringBuilder();
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    strBuilder.Append(table.Columns[i].ColumnName);
                    // The last column ends the line instead of adding a comma, so columns A, B and
                    // C give the header A,B,C followed by CRLF.
                    strBuilder.Append((i == (table.Columns.Count - 1)) ? "\r\n" : ",");
                }
                foreach (DataRow row in table.Rows)
                {
                    for (int j = 0; j < table.Columns.Count; j++)
                    {
                        // Line breaks become spaces so each row stays on one line, and commas
                        // become semicolons so a cell can never add a column: x,y is written as
                        // x;y. A DBNull cell gives an empty string, and the object replacement
                        // character U+FFFC becomes the text [attachment].
                        str = row[j].ToString().Replace("\r\n", " ");
                        str = str.Replace("\r", " ");
                        str = str.Replace("\n", " ");
                        str = str.Replace("￼", "[attachment]");
                        str = str.Replace(",", ";");
                        // Each data cell, unlike the header names, is trimmed and then preceded by
                        // a tab character, so a value of " 42 " is written as a tab followed by
                        // 42.
                        strBuilder.Append("\t" + str.Trim());
                        strBuilder.Append((j == (table.Columns.Count - 1)) ? "\r\n" : ",");
                    }
                }
                // Encoding.UTF8 writes a byte order mark, which lets spreadsheet programs detect
                // UTF-8. Any error is traced and passed on to the caller.
                File.WriteAllText(csvFullName, strBuilder.ToString(),Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[GenerateCsv]:" + ex.ToString());
                throw;
            }            
        }

        public void AppendCsvFile(DataTable table, string csvFullName)
        {
            // A missing file is skipped without any error and is not created, so this method never
            // writes a header.
            if (!File.Exists(csvFullName))
            {
                return;
            }
            StringBuilder strBuilder;            
            string cellData = string.Empty;
            try
            {
                strBuilder = new StringBuilder();
                foreach (DataRow row in table.Rows)
                {
                    for (int j = 0; j < table.Columns.Count; j++)
                    {
                        cellData = row[j].ToString().Replace("\r\n", " ");
                        cellData = cellData.Replace("\r", " ");
                        cellData = cellData.Replace("\n", " ");
                        cellData = cellData.Replace("￼", "[attachment]");
                        cellData = cellData.Replace(",", ";");
                        strBuilder.Append("\t" + cellData.Trim());
                        strBuilder.Append((j == (table.Columns.Count - 1)) ? "\r\n" : ",");
                    }
                }
                File.AppendAllText(csvFullName, strBuilder.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[GenerateCsv]:" + ex.ToString());
                throw;
            }
        }
    }
}
