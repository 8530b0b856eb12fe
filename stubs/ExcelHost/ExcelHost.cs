// Stands in for Excel: loads the add-in as Excel does when it starts, clicks the toolbar buttons named on the command line and prints the active sheet after each.
using System;
using System.Linq;
using Extensibility;
using Microsoft.Office.Interop.Excel;

static class ExcelHost
{
	[STAThread]
	static void Main(string[] args)
	{
		var excel = new Application();
		var addIn = new TI.Connect();
		Array custom = new object[0];
		addIn.OnConnection(excel, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
		addIn.OnStartupComplete(ref custom);
		foreach (string word in args)
		{
			excel.CommandBars["Standard"].Controls.First(button => button.Caption.Contains(word)).Execute();
			var sheet = (Worksheet)excel.ActiveSheet;
			Range last = sheet.UsedRange.SpecialCells(XlCellType.xlCellTypeLastCell, null);
			for (int row = 1; row <= last.Row; row++)
			{
				Console.WriteLine(string.Join("\t", Enumerable.Range(1, last.Column).Select(column => sheet.Cells[row, column].Text)));
			}
		}
		addIn.OnBeginShutdown(ref custom);
		addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
	}
}
