using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Extensibility;
using Microsoft.Office.Interop.Excel;
using TI;
using Xunit;
using Application = Microsoft.Office.Interop.Excel.Application;

// The add-in's dialogs are modal and global: its tests run one at a time, in this one class.
public class ConnectTests
{
	const string Caption = "SBuild Variant Conf Add-in for Excel";
	/// <summary>
	/// The export test expects this exact text back, so its spacing is the expected alignment: each
	/// column is padded to its longest entry plus one space.
	/// </summary>
	const string VariantConf =
@"// Variants of the demo build
[General]
Target                                              arm sim

[Variants]
KeyOfTheVariantTableThatIsLongerThanFiftyCharacters v1  v2
Item1                                               007 yy
                                                    zzz w
";
	readonly Application excel = new Application();
	readonly Connect addIn = new Connect();
	/// <summary>
	/// The folder is named by a new GUID, so runs never share files.
	/// </summary>
	readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
	Array custom = new object[0];

	List<Microsoft.Office.Core.CommandBarButton> Toolbar => excel.CommandBars["Standard"].Controls;
	Worksheet Sheet => (Worksheet)excel.ActiveSheet;

	/// <summary>
	/// Gives every nested control, with each child's descendants listed before the child.
	/// </summary>
	static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(child => All(child).Concat(new[] { child }));

	/// <summary>Clicks the add-in's button whose caption holds word, and answers each dialog it opens as a user would: path into a file dialog's name box, then the dialog's accept button. Gives the captions of the dialogs.</summary>
	string[] Click(string word, string path)
	{
		// Idle fires again and again while a dialog is open, so this list keeps a dialog from
		// being answered twice.
		var answered = new List<Form>();
		EventHandler answer = (sender, e) =>
		{
			Form dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Visible && !answered.Contains(form));
			if (dialog == null) return;
			answered.Add(dialog);
			// Only editable combo boxes get the path, so a message box with no name box just has
			// its accept button pressed.
			foreach (ComboBox name in All(dialog).OfType<ComboBox>().Where(box => box.DropDownStyle == ComboBoxStyle.DropDown)) name.Text = path;
			((IButtonControl)dialog.AcceptButton).PerformClick();
		};
		// The handler is attached only while Execute runs, so later idle events answer nothing.
		System.Windows.Forms.Application.Idle += answer;
		Toolbar.Single(button => button.Caption.Contains(word)).Execute();
		System.Windows.Forms.Application.Idle -= answer;
		return answered.Select(dialog => dialog.Text).ToArray();
	}

	string[] Import(string text)
	{
		string path = Path.Combine(folder, "variants.ini");
		File.WriteAllText(path, text);
		// Connecting after startup adds the buttons at once, as the first test shows, so no
		// OnStartupComplete call is needed.
		addIn.OnConnection(excel, ext_ConnectMode.ext_cm_AfterStartup, addIn, ref custom);
		return Click("Import", path);
	}

	[Fact]
	public void ButtonsComeWithStartupAndGoWithUnloading()
	{
		// At startup the buttons wait for OnStartupComplete.
		addIn.OnConnection(excel, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
		Assert.Empty(Toolbar);
		addIn.OnStartupComplete(ref custom);
		Assert.Equal(2, Toolbar.Count);
		addIn.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref custom);
		Assert.Empty(Toolbar);

		addIn.OnConnection(excel, ext_ConnectMode.ext_cm_AfterStartup, addIn, ref custom);
		Assert.Equal(new[] { "Import Variant Conf", "Export Variant Conf" }, Toolbar.Select(button => button.Caption));
		addIn.OnBeginShutdown(ref custom);
		addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
		Assert.Empty(Toolbar);
	}

	[Fact]
	public void ImportFillsANewWorkbookOneItemACell()
	{
		Assert.Equal(new[] { "Open" }, Import(VariantConf));

		// The workbook Excel starts with, plus the one the import made.
		Assert.Equal(2, excel.Workbooks.Count);
		Assert.True(excel.ActiveWorkbook.Saved);
		string[][] rows = Enumerable.Range(1, 8).Select(row => Enumerable.Range(1, 3).Select(column => Sheet.Cells[row, column].Text).ToArray()).ToArray();
		Assert.Equal(new[] { "// Variants of the demo build", "", "" }, rows[0]);
		Assert.Equal(new[] { "[General]", "", "" }, rows[1]);
		Assert.Equal(new[] { "Target", "arm", "sim" }, rows[2]);
		Assert.Equal(new[] { "", "", "" }, rows[3]);
		Assert.Equal(new[] { "KeyOfTheVariantTableThatIsLongerThanFiftyCharacters", "v1", "v2" }, rows[5]);
		Assert.Equal(new[] { "Item1", "007", "yy" }, rows[6]);
		// A continuation line's leading blanks leave the first cell empty.
		Assert.Equal(new[] { "", "zzz", "w" }, rows[7]);
		Assert.Equal(ColorTranslator.ToOle(Color.Green), Sheet.Cells[1, 1].Font.Color);
		Assert.Equal(true, Sheet.Cells[2, 1].Font.Bold);
		Assert.Equal(true, Sheet.Cells[5, 1].Font.Bold);
		// An ordinary key row has no bold set on its cell, its column or all columns.
		Assert.Null(Sheet.Cells[3, 1].Font.Bold);
		// The key is 51 characters long, yet the expected width is 50.
		Assert.Equal(50, Sheet.Columns[1, Type.Missing].ColumnWidth);
		Assert.Equal(1, excel.ActiveWindow.SplitColumn);
		// The split falls after column 1 and after row 6, the variant table's header row.
		Assert.Equal(6, excel.ActiveWindow.SplitRow);
	}

	[Fact]
	public void ImportWarnsOfAFileWithoutVariants()
	{
		// Without a [Variants] section a warning with the add-in's caption follows the Open
		// dialog, and no workbook is added.
		Assert.Equal(new[] { "Open", Caption }, Import("[General]\nTarget arm\n"));
		Assert.Single(excel.Workbooks);
	}

	[Fact]
	public void ExportWritesTheSheetBackAligned()
	{
		Assert.Equal(new[] { "Open" }, Import(VariantConf));
		// Cleared so the test can see the export set it again.
		excel.ActiveWorkbook.Saved = false;
		string path = Path.Combine(folder, "exported.ini");

		Assert.Equal(new[] { "Save As" }, Click("Export", path));

		// The verbatim literal takes the source file's line ends, which may be CRLF, but the
		// export is expected with LF only.
		Assert.Equal(VariantConf.Replace("\r\n", "\n"), File.ReadAllText(path));
		Assert.True(excel.ActiveWorkbook.Saved);
	}
}
