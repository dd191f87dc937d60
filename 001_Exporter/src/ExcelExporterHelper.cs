/*
 * Builds a legacy .xls workbook in memory from a DataTable with NPOI and writes it to disk.
 * GenerateExcel gets the bytes from DataTable2Excel. That method splits the rows across sheets of
 * at most EXCEL03_MaxRow data rows and hands each range to DataWrite2Sheet, which writes a header
 * row and then one row per table row, every cell as text. Each level traces an exception and
 * rethrows it.
 */
using System.Data;
using System.Diagnostics;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Exporter
{
    public class ExcelExporterHelper
    {
        /// <summary>
        /// This is the 256-column limit of the .xls format. Columns beyond it are dropped from both
        /// the header and the data rows.
        /// </summary>
        private const int MaxColumns = 256;
        /// <summary>
        /// Sheets are split at this row count, which also bounds how many data rows one sheet
        /// receives: 65,535 data rows plus the header fill the 65,536 rows of an .xls sheet.
        /// </summary>
        private int EXCEL03_MaxRow = 65535;               
        private static ExcelExporterHelper instance;

        /// <summary>
        /// Created on first access and reused; nothing in the helper changes between calls.
        /// </summary>
        public static ExcelExporterHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ExcelExporterHelper();
                }
                return instance;
            }
        }
        private ExcelExporterHelper()
        {
            
        }
        
        public void GenerateExcel(DataTable table, string excelFullName)
        {
            try
            {                
                var excelData = DataTable2Excel(table, "Sheet1");
                // An existing file is left untouched and nothing is reported, even though the
                // workbook was already built. FileMode.CreateNew also throws if the file appears
                // between this check and the open.
                if (!File.Exists(excelFullName))
                {
                    using (FileStream fileStream = new FileStream(excelFullName, FileMode.CreateNew))
                    {
                        fileStream.Write(excelData, 0, excelData.Length);
                        fileStream.Close();
                    }
                }
            }
            catch(System.Exception ex)
            {
                Trace.WriteLine("[GenerateExcel]:"+ex.ToString());
                throw;
            }
           
        }

        private byte[] DataTable2Excel(DataTable dt, string sheetName)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            try
            {
                IWorkbook workBook = new HSSFWorkbook();
                // Fewer than 65,535 rows fit on one sheet named sheetName. An empty table gives
                // the range 0 to -1, so that sheet holds only the header.
                if (dt.Rows.Count < EXCEL03_MaxRow)
                {
                    DataWrite2Sheet(dt, 0, dt.Rows.Count - 1, workBook, sheetName);
                }
                else
                {
                    // For example, with 150,000 rows this gives 2 full sheets named Sheet10 and
                    // Sheet11, and then a remainder sheet named Sheet12.
                    int page = dt.Rows.Count / EXCEL03_MaxRow;
                    for (int i = 0; i < page; i++)
                    {
                        var startRow = i * EXCEL03_MaxRow;
                        var endRow = i * EXCEL03_MaxRow + EXCEL03_MaxRow - 1;
                        DataWrite2Sheet(dt, startRow, endRow, workBook, sheetName + i.ToString());
                    }
                    // With 150,000 rows this is 18,930, so the remainder sheet covers rows 131,070
                    // to 149,999. When the count is an exact multiple, it is 0 and the last call
                    // gets an empty range, giving a sheet with only the header.
                    int lastRowCount = dt.Rows.Count % EXCEL03_MaxRow;
                    DataWrite2Sheet(dt, dt.Rows.Count - lastRowCount, dt.Rows.Count - 1, workBook, sheetName + page.ToString());
                }
                workBook.Write(ms);
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("[DataTable2Excel]:" + ex.ToString());
                throw;
            }
            // Errors are traced and passed on, so only a whole workbook is returned.
            return ms.ToArray();
        }

        private void DataWrite2Sheet(DataTable dt, int startRow, int endRow, IWorkbook book, string sheetName)
        {
            try
            {
                ISheet sheet = book.CreateSheet(sheetName);
                IRow headerRow = sheet.CreateRow(0);
                int columnCount = 0;
                while (columnCount < ((dt.Columns.Count < MaxColumns) ? dt.Columns.Count : MaxColumns))
                {
                    ICell cell = headerRow.CreateCell(columnCount);
                    // DataColumn.Caption returns ColumnName when no caption was set.
                    string columnName = dt.Columns[columnCount].Caption ?? dt.Columns[columnCount].ColumnName;
                    cell.SetCellValue(columnName);
                    ++columnCount;
                }
                // Sheet rows start at 1, below the header, while table rows run from startRow to
                // endRow inclusive. Table row startRow therefore lands on sheet row 1.
                int count = 1;
                for (int i = startRow; i <= endRow; i++)
                {
                    DataRow dr = dt.Rows[i];
                    IRow dataRow = sheet.CreateRow(count++);
                    int dataCount = 0;
                    while (dataCount < ((dr.ItemArray.Length < MaxColumns) ? dr.ItemArray.Length : MaxColumns))
                    {
                        // Every value is stored as a string through ToString, so numbers and dates
                        // become text cells and DBNull becomes an empty cell.
                        dataRow.CreateCell(dataCount).SetCellValue(dr[dataCount].ToString());
                        ++dataCount;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("[DataWrite2Sheet]:" + ex.ToString());
                throw;
            }
        }
    }
}
