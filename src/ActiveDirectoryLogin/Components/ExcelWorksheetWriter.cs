/*
 * Builds the rows of one OpenXML worksheet and tracks the longest text seen in each column, so
 * that a matching Columns element can be produced. AddHeaders writes to row 1, and AddRow writes
 * to rows 2, 3 and so on in call order. Both go through the private AddRow, which appends the
 * cells and updates the per-column widths. GetColumns only reflects the rows added so far, so call
 * it after the last row. A cell is typed as a Number when its text parses as a finite
 * invariant-culture float, and as a String otherwise.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ActiveDirectoryLogin.Components
{
    /// <summary>
    /// Facilitates adding worksheet rows while normalizing the column widths.
    /// </summary>
    public class ExcelWorksheetWriter
    {
        /// <summary>
        /// Column width is not directly correlated to characters, so experimentation was done based on the results.
        /// The long timecodes with 11pt font and bold need the additional padding.
        /// </summary>
        private const int ColumnWidthPadding = 3;
        /// <summary>
        /// Headers always sit in row 1, and data rows start at row 2 whether or not headers were
        /// added.
        /// </summary>
        private const int HeaderCellsRowIndex = 1;

        /// <summary>
        /// Holds the largest character count seen for each zero-based column index.
        /// </summary>
        private readonly List<int> minColumnWidths = new List<int>();
        private Row currentRow;
        /// <summary>
        /// The next data row index, which starts at 2.
        /// </summary>
        private uint currentRowIndex = HeaderCellsRowIndex + 1;

        public ExcelWorksheetWriter(string sheetName)
        {
            this.Name = sheetName;
            this.SheetData = new SheetData();
        }

        public string Name { get; }
        public SheetData SheetData { get; }

        public void AddHeaders(IList<string> headerValues)
        {
            AddRow(HeaderCellsRowIndex, headerValues);
        }

        public void AddRow(IList<string> rowValues)
        {
            // The post-increment makes the first call write row 2 and the next call write row 3.
            AddRow(this.currentRowIndex++, rowValues);
        }

        public Columns GetColumns()
        {
            var columns = new Columns();
            for (uint columnIndex = 0; columnIndex < this.minColumnWidths.Count; columnIndex++)
            {
                int columnWidth = this.minColumnWidths[(int)columnIndex];
                // A column whose cells were all null or empty gets no Column element, so Excel
                // keeps its default width for it.
                if (columnWidth == 0) continue;

                // Min and Max are 1-based, so index 0 maps to column 1. For example, a longest
                // value of 10 characters gives a width of 13.
                columns.Append(new Column()
                {
                    Min = columnIndex + 1,
                    Max = columnIndex + 1,
                    Width = columnWidth + ColumnWidthPadding,
                    CustomWidth = true,
                });
            }

            return columns;
        }

        private void AddRow(uint rowIndex, IList<string> rowValues)
        {
            this.currentRow = new Row() { RowIndex = rowIndex };
            SheetData.Append(this.currentRow);

            for (int cellIndex = 0; cellIndex < rowValues.Count; cellIndex++)
            {
                var cellValue = rowValues[cellIndex];

                SetColumMinimumWidth(cellValue, cellIndex);

                this.currentRow.Append(CreateCell(cellValue));
            }
        }

        private Cell CreateCell(string cellValue)
        {
            var cell = new Cell();
            cell.CellValue = new CellValue(cellValue);
            cell.DataType = ParseCellsDataType(cellValue);

            return cell;
        }

        private EnumValue<CellValues> ParseCellsDataType(string cellValue)
        {
            // The cell's text is written as it is, so only text in the file's own number form
            // (invariant, finite) makes a Number cell.
            var isNumericCell = Single.TryParse(cellValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float number)
                && !Single.IsNaN(number) && !Single.IsInfinity(number);
            return isNumericCell ? new EnumValue<CellValues>(CellValues.Number) : new EnumValue<CellValues>(CellValues.String);
        }

        private void SetColumMinimumWidth(string cellValue, int columnIndex)
        {
            // A null cell counts as length 0.
            var cellLength = cellValue?.Length ?? 0;
            // Cells are visited in index order, so a column seen for the first time has an index
            // equal to Count and is simply appended.
            if (this.minColumnWidths.Count <= columnIndex)
            {
                this.minColumnWidths.Add(cellLength);
                return;
            }

            this.minColumnWidths[columnIndex] = Math.Max(this.minColumnWidths.ElementAtOrDefault(columnIndex), cellLength);
        }
    }
}
