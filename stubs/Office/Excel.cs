// Stand-in for Excel and its interop assembly (Microsoft.Office.Interop.Excel): workbooks, sheets and cells in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
	public enum XlCellType { xlCellTypeLastCell = 11 }

	/// <summary>Excel as it starts: one empty workbook and the "Standard" toolbar.</summary>
	public class Application
	{
		public CommandBars CommandBars = new CommandBars { ["Standard"] = new CommandBar() };
		public Workbooks Workbooks = new Workbooks();
		public Workbook ActiveWorkbook => Workbooks.Last();
		public object ActiveSheet => ActiveWorkbook.Sheet;
		public Window ActiveWindow => ActiveWorkbook.Window;

		public Application() => Workbooks.Add(null);
	}

	public class Workbooks : List<Workbook>
	{
		public Workbook Add(object Template)
		{
			var workbook = new Workbook();
			base.Add(workbook);
			return workbook;
		}
	}

	public class Workbook
	{
		internal Worksheet Sheet = new Worksheet();
		internal Window Window = new Window();
		public bool Saved;
	}

	public class Window
	{
		public int SplitColumn, SplitRow;
	}

	public class Worksheet
	{
		readonly Dictionary<Tuple<int, int>, Range> ranges = new Dictionary<Tuple<int, int>, Range>();

		/// <summary>The cell at row and column; row 0 stands for a whole column, column 0 for all columns.</summary>
		internal Range Range(int row, int column)
		{
			var key = Tuple.Create(row, column);
			if (!ranges.TryGetValue(key, out Range range))
			{
				range = ranges[key] = new Range(this, row, column);
			}
			return range;
		}

		internal IEnumerable<Range> Used => ranges.Values.Where(range => range.Row > 0 && range.Column > 0 && range.Text != "");
		/// <summary>
		/// UsedRange here is the whole sheet, unlike Excel's used area.
		/// </summary>
		public Range Cells => Range(0, 0);
		public Range Columns => Cells;
		public Range UsedRange => Cells;
	}

	/// <summary>A cell, a column (row 0) or all columns (row and column 0).</summary>
	public class Range
	{
		readonly Worksheet sheet;
		public readonly int Row, Column;
		public readonly Font Font;
		public object NumberFormat;
		object value2;
		public double ColumnWidth = 8.43;

		internal Range(Worksheet sheet, int row, int column)
		{
			this.sheet = sheet;
			Row = row;
			Column = column;
			Font = new Font(Parent?.Font);
		}

		/// <summary>Cells[row, column] is one cell; Columns[column, missing] one column.</summary>
		public Range this[object RowIndex, object ColumnIndex] => ColumnIndex is int column ? sheet.Range((int)RowIndex, column) : sheet.Range(0, (int)RowIndex);

		/// <summary>As Excel enters it: text that reads as a number becomes that number, unless the cell, its column or all columns are formatted as text ("@").</summary>
		public object Value2
		{
			get => value2;
			set => value2 = value is string text && !"@".Equals(Format) && text.Any(char.IsDigit) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : value;
		}

		/// <summary>The range whose font and number format hold where this one sets none: a cell's column, a column's all columns.</summary>
		Range Parent => Row > 0 ? sheet.Range(0, Column) : Column > 0 ? sheet.Range(0, 0) : null;

		object Format => NumberFormat ?? Parent?.Format;

		public string Text => Value2?.ToString() ?? "";
		public Range EntireColumn => sheet.Range(0, Column);

		/// <summary>
		/// Only cells with text count here; Excel's last cell also counts cells that are only
		/// formatted.
		/// </summary>
		public Range SpecialCells(XlCellType Type, object Value) => sheet.Range(sheet.Used.Select(cell => cell.Row).DefaultIfEmpty(1).Max(), sheet.Used.Select(cell => cell.Column).DefaultIfEmpty(1).Max());

		/// <summary>Fits each column of this range to its longest text.</summary>
		public void AutoFit()
		{
			foreach (var cells in sheet.Used.Where(cell => Column == 0 || cell.Column == Column).GroupBy(cell => cell.Column))
			{
				// Width here is the character count; Excel measures the text in its font.
				sheet.Range(0, cells.Key).ColumnWidth = cells.Max(cell => cell.Text.Length);
			}
		}
	}

	/// <summary>A font whose unset attributes are those of its column, or of all columns.</summary>
	public class Font
	{
		readonly Font parent;
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		internal Font(Font parent) => this.parent = parent;

		object Get(string name) => values.TryGetValue(name, out object value) ? value : parent?.Get(name);

		public object Name { get => Get("Name"); set => values["Name"] = value; }
		public object Color { get => Get("Color"); set => values["Color"] = value; }
		public object Bold { get => Get("Bold"); set => values["Bold"] = value; }
	}
}
