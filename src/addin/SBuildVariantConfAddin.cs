/*
 * An Excel COM add-in that adds "Import Variant Conf" and "Export Variant Conf" caption buttons to
 * the "Standard" command bar and moves variant conf .ini files between text and worksheets.
 * OnConnection stores the Excel application, OnStartupComplete creates the buttons and attaches
 * their Click handlers, and OnBeginShutdown deletes them, so it relies on OnStartupComplete having
 * run first. Import loads a file that contains "[variants]" into a new workbook, one worksheet row
 * per file line. Export writes the active sheet back out, padding the columns so they line up.
 * Both handlers mark the workbook as saved and show any exception in a message box.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace TI
{
	/// <summary>Summary description for Connect.</summary>
	[GuidAttribute("43135AE1-5ECB-4DB9-9087-114E67FD3A96"), ProgId("SbuildVariantConfAddin.Connect")]
	public class Connect:IDTExtensibility2
	{
		/// <summary>
		/// Created in OnStartupComplete and deleted in OnBeginShutdown; kept in fields rather than
		/// locals so the Click subscriptions stay attached to a live reference.
		/// </summary>
		private CommandBarButton btnImport;
		private CommandBarButton btnExport;
        /// <summary>
        /// Host application captured in OnConnection; both click handlers read the active workbook,
        /// sheet and window through it.
        /// </summary>
        private Excel.Application appExcel;
        private object addInInstance;

		public Connect()
		{
        }

        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
        {
            appExcel = (Excel.Application)application;
            addInInstance = addInInst;
            // Excel calls OnStartupComplete itself only when the add-in loads at startup, so when
            // it is connected later the buttons are created from here instead.
            if (connectMode !=ext_ConnectMode.ext_cm_Startup)
            {
                this.OnStartupComplete(ref custom);
            }
        }
        
		/// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface.Receives notification that the Add-in is being unloaded.</summary>
		/// <param term='disconnectMode'>Describes how the Add-in is being unloaded. </param>
		/// <param term='custom'>Array of parameters that are host application specific. </param>
		/// <seealso class='IDTExtensibility2'></seealso>		
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
		{
			// On host shutdown Excel calls OnBeginShutdown itself; in every other unload the call
			// is made here so the buttons are removed while Excel keeps running.
			if(disconnectMode !=ext_DisconnectMode.ext_dm_HostShutdown)
			{
				this.OnBeginShutdown(ref custom);
			}
            appExcel = null;
		}
				
		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.Receives notification when the collection of Add-ins has changed.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2'></seealso>		
        public void OnAddInsUpdate(ref System.Array custom)
        {
        }
				
		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface.Receives notification that the host application has completed loading.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2'></seealso>		
        public void OnStartupComplete(ref System.Array custom)
        {
            object missing = System.Reflection.Missing.Value;
            CommandBar standardBar = appExcel.CommandBars["Standard"];
            // The final true is the Temporary argument of Controls.Add, so the button is not saved
            // with the command bar and is recreated on each connection.
            btnImport = (CommandBarButton)standardBar.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, true);
            btnImport.Caption = "Import Variant Conf";
            btnImport.Style = MsoButtonStyle.msoButtonCaption;
            btnImport.Click += new _CommandBarButtonEvents_ClickEventHandler(btnImport_Click);
            btnExport = (CommandBarButton)standardBar.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, true);
            btnExport.Caption = "Export Variant Conf";
            btnExport.Style = MsoButtonStyle.msoButtonCaption;
            btnExport.Click += new _CommandBarButtonEvents_ClickEventHandler(btnExport_Click);
        }

		/// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface.Receives notification that the host application is being unloaded.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2'></seealso>		
        public void OnBeginShutdown(ref System.Array custom)
        {
            object missing = System.Reflection.Missing.Value;
            // Requires both buttons to exist, which holds only after OnStartupComplete has run.
            btnExport.Delete(missing);
            btnImport.Delete(missing);
            btnExport = null;
            btnImport = null;
        }

        private void btnExport_Click(Microsoft.Office.Core.CommandBarButton cmdBarbutton, ref bool cancel)
        {
            try
            {
                SaveFileDialog SaveDialog = new SaveFileDialog();
                SaveDialog.Filter = "ini files (*.ini)|*.ini";
                SaveDialog.RestoreDirectory = true;

                if (SaveDialog.ShowDialog() == DialogResult.OK)
                {
                    object missing = System.Reflection.Missing.Value;
                    Worksheet workSheet = (Worksheet)appExcel.ActiveSheet;
                    // The last used cell gives the bounds: a last cell at D12 yields 12 rows and 4
                    // columns, and every loop below starts at row 1, column 1.
                    int iWorkSheetRows = (workSheet.UsedRange.SpecialCells(XlCellType.xlCellTypeLastCell, missing)).Row;
                    int iWorkSheetColumns = (workSheet.UsedRange.SpecialCells(XlCellType.xlCellTypeLastCell, missing)).Column;
                    // Holds the widest displayed text of each column, at index column minus 1; the
                    // padding in the write loop uses it.
                    int[] paColumnMaxLen = new int[iWorkSheetColumns];
                    for (int iColumn = 1; iColumn <= iWorkSheetColumns; iColumn++)
                    {
                        paColumnMaxLen[iColumn - 1] = 0;
                        for (int iRow = 1; iRow <= iWorkSheetRows; iRow++)
                        {
                            Range workSheetRange = (Range)workSheet.Cells[iRow, iColumn];
                            // Comment and section header cells are written alone and unpadded, so
                            // they are left out of the width count and a long comment does not
                            // widen the data columns.
                            if (workSheetRange.Text.ToString().StartsWith("//") == false && workSheetRange.Text.ToString().StartsWith("[") == false)
                            {
                                int iColumnItemLen = workSheetRange.Text.ToString().Length;
                                if (paColumnMaxLen[iColumn - 1] < iColumnItemLen)
                                {
                                    paColumnMaxLen[iColumn - 1] = iColumnItemLen;
                                }
                            }
                        }
                    }   

                    StreamWriter sw = null;
                    try
                    {
                        // CreateText replaces any file that already exists at the chosen path.
                        sw = File.CreateText(SaveDialog.FileName);
                        for (int iRow = 1; iRow <= iWorkSheetRows; iRow++)
                        {
                            StringBuilder sRow = new StringBuilder();
                            Range workSheetKeyRange = (Range)workSheet.Cells[iRow, 1];
                            string sKey = workSheetKeyRange.Text.ToString();
                            Range workSheetValueRange = (Range)workSheet.Cells[iRow, 2];
                            string sValue = workSheetValueRange.Text.ToString();
                            // Only the first two cells decide emptiness; such a row still produces
                            // an empty line at the WriteLine below, even if later columns hold
                            // text.
                            if (sKey == "" && sValue == "")
                            {
                                // nothing to do since empty row
                            }
                            else if (sKey.StartsWith("//") == true || sKey.StartsWith("[") == true)
                            {
                                sRow.Append(sKey);
                            }
                            else
                            {
                                for (int iColumn = 1; iColumn <= iWorkSheetColumns; iColumn++)
                                {
                                    Range workSheetRange = (Range)workSheet.Cells[iRow, iColumn];
                                    // The last column is written without padding, so lines carry
                                    // no trailing spaces from it.
                                    if (iColumn == iWorkSheetColumns)
                                    {
                                        sRow.Append(workSheetRange.Text.ToString());
                                    }
                                    else
                                    {
                                        // Padding to the column maximum plus 1 leaves at least one
                                        // space between columns: with a maximum of 5, "ab" becomes
                                        // "ab" followed by 4 spaces, 6 characters in all.
                                        sRow.Append(workSheetRange.Text.ToString().PadRight(paColumnMaxLen[iColumn - 1] + 1));
                                    }                        
                                }
                            }                            
                            
                            sw.WriteLine(sRow.ToString());
                        }
                    }
                    finally
                    {
                        if (sw != null)
                        {
                            sw.Close();
                        }
                    }

                    Excel.Workbook workBook = appExcel.ActiveWorkbook;
                    // Marks the workbook as having no unsaved changes, so closing it does not
                    // prompt to save; the .ini file is the output.
                    workBook.Saved = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SBuild Variant Conf Add-in for Excel", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        private void btnImport_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                object missing = System.Reflection.Missing.Value;
                OpenFileDialog OpenDialog = new OpenFileDialog();
                OpenDialog.Filter = "ini files (*.ini)|*.ini";
                OpenDialog.RestoreDirectory = true;

                if (OpenDialog.ShowDialog() == DialogResult.OK)
                {
                    StreamReader sr = null;
                    try
                    {
                        sr = File.OpenText(OpenDialog.FileName);

                        string sContent = sr.ReadToEnd();
                        // This check is case-insensitive and searches the whole file, not just
                        // header lines; the reader is then closed and reopened so line reading
                        // starts again from the beginning.
                        if (sContent.ToLower().IndexOf(@"[variants]") > -1)
                        {
                            sr.Close();
                            sr = File.OpenText(OpenDialog.FileName);
                            Workbooks workBooks = appExcel.Workbooks;
                            // The new workbook becomes the active one, so ActiveSheet below is its
                            // first sheet.
                            workBooks.Add(missing);
                            Worksheet workSheet = (Worksheet)appExcel.ActiveSheet;
                            // Text format on every column keeps values such as numbers or leading
                            // zeros exactly as they appear in the file.
                            workSheet.Columns.NumberFormat = "@";
                            string sReadLine = "";
                            // Advanced once per file line before writing, so file line n lands in
                            // worksheet row n, blank lines included.
                            int iRow = 0;
                            // Row count kept above the split; it stays 0 when no "[Variants]"
                            // header is found, and then no row split is set.
                            int iLastKeyLine = 0;
                            while ((sReadLine = sr.ReadLine()) != null)
                            {
                                if (sReadLine.StartsWith("//"))
                                {
                                    //Comment line
                                    Range workSheetRange = (Range)workSheet.Cells[++iRow, 1];
                                    workSheetRange.Value2 = sReadLine;
                                    workSheetRange.Font.Color = ColorTranslator.ToOle(Color.Green);
                                }
                                else if (sReadLine.StartsWith("["))
                                {
                                    //Section Header
                                    Range workSheetRange = (Range)workSheet.Cells[++iRow, 1];
                                    workSheetRange.Value2 = sReadLine;
                                    workSheetRange.Font.Bold = true;
                                    // Unlike the earlier check, this match is case-sensitive, so a
                                    // header written as "[variants]" passes the file check but
                                    // sets no row split.
                                    if (sReadLine.IndexOf("[Variants]") >= 0)
                                    {
                                        // Example: a "[Variants]" header on row 7 gives 8, so the
                                        // header and the line after it stay above the split.
                                        iLastKeyLine = iRow + 1;
                                    }
                                }
                                else
                                {
                                    //Other lines
                                    char[] delimiter = { ' ' };
                                    string[] lineElement;
                                    // Splitting on single spaces yields empty strings for runs of
                                    // spaces: "KEY   val" gives "KEY", "", "", "val", which the
                                    // loop below writes to columns 1 and 2.
                                    lineElement = sReadLine.Split(delimiter);
                                    iRow++;
                                    int iColumn = 0;                 
                                    for(int i = 0; i < lineElement.Length; i++)
                                    {
                                        //Remove empty spaces
                                        if(i == 0 || (lineElement[i] != "" && lineElement[i] != null))
                                        {
                                            // The first element is always kept, even when empty,
                                            // so a line starting with a space leaves column 1
                                            // blank and shifts its values one column right; a
                                            // blank file line writes an empty cell in column 1.
                                            Range workSheetRange = (Range)workSheet.Cells[iRow, ++iColumn];
                                            workSheetRange.Value2 = lineElement[i];
                                        }
                                    }
                                } 
                            }
                            // The fixed-width font keeps the worksheet view close to the padded
                            // text layout that export writes.
                            workSheet.Columns.Font.Name = "Courier New";
                            workSheet.Columns.EntireColumn.AutoFit();
                            // After AutoFit, column 1 can become very wide from long comment or
                            // header lines, so its width is capped at 50.
                            Range workSheetMaxWidthRange = (Range)workSheet.Columns[1, missing];
                            if ((double)workSheetMaxWidthRange.ColumnWidth > 50.0)
                            {
                                workSheetMaxWidthRange.ColumnWidth = 50;
                            }
                            // The active window belongs to the workbook just created, so the
                            // splits apply to the imported sheet.
                            Window appWindow = appExcel.ActiveWindow;
                            //Freeze 1st column
                            appWindow.SplitColumn = 1;
                            //Freeze header rows
                            if (iLastKeyLine > 0)
                            {
                                appWindow.SplitRow = iLastKeyLine;
                            }
                            Excel.Workbook workBook = appExcel.ActiveWorkbook;
                            // The new workbook is marked saved so closing it without edits gives
                            // no save prompt.
                            workBook.Saved = true;
                        }
                        else
                        {
                            // Reached when "[variants]" appears nowhere in the file; no workbook
                            // is created in that case.
                            MessageBox.Show("This file is not a variant conf file. Please select a variant conf file.", "SBuild Variant Conf Add-in for Excel", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        
                            
                    }
                    finally
                    {
                        if (sr != null)
                        {
                            sr.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including COM or file errors, ends here; rows already written to
                // the new sheet stay in place.
                MessageBox.Show(ex.Message, "SBuild Variant Conf Add-in for Excel", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
