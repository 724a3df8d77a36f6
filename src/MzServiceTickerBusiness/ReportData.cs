/*
 * Plain containers for a report shaped as a table. A report has a title and lists of header, body
 * and footer rows. Each row is a list of cells, and each cell has a type string and a value.
 */
using System.Collections.Generic;

namespace MzServiceTickerBusiness.ReportData
{
    public class ReportTable
    {
        public string Title { get; set; }
        public List<ReportRow> THead { get; set; }
        public List<ReportRow> TBody { get; set; }
        public List<ReportRow> TFoot { get; set; }

        public ReportTable()
        {
            Title = string.Empty;
            THead = new List<ReportRow>();
            TBody = new List<ReportRow>();
            TFoot = new List<ReportRow>();
        }
    }

    public class ReportRow
    {
        public List<ReportCell> Cells { get; set; }

        /// <summary>
        /// Cells keep the order they are given in, and new ReportRow() gives an empty row.
        /// </summary>
        public ReportRow(params ReportCell[] cells)
        {
            Cells = new List<ReportCell>(cells);
        }
    }

    public class ReportCell
    {
        public string CellType { get; set; }
        public object CellValue { get; set; }

        public ReportCell(string cellType, object cellValue)
        {
            CellType = cellType;
            CellValue = cellValue;
        }
    }
}
