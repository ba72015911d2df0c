/*
 * Writes a grid's visible columns to an .xlsx file chosen in a save dialog, then shows message
 * HMSVCOMN_12. Headers go in row 1 and cell text from row 2. Cancelling the dialog writes nothing
 * and shows no message.
 */
using System;
using System.Windows.Forms;

using ClosedXML.Excel;

namespace torrelio
{
    public class ExportUtil
    {
        /// <summary>
        /// 一覧を表示のまま（表示列の見出しと値）保存ダイアログで選んだ .xlsx へ
        /// </summary>
        public static void outputExcel(BaseGrid grid)
        {
            SaveFileDialog dialog = new SaveFileDialog { Filter = "エクセル形式(*.xlsx)|*.xlsx", OverwritePrompt = true };
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            using (XLWorkbook book = new XLWorkbook())
            {
                IXLWorksheet sheet = book.Worksheets.Add("Sheet1");
                int colNo = 1;
                foreach (String name in grid.getShowFields())
                {
                    sheet.Cell(1, colNo).Value = grid.Columns[name].HeaderText;
                    for (int rowIndex = 0; rowIndex < grid.Rows.Count; rowIndex++)
                    {
                        // Row index 0 goes to sheet row 2. Values are trimmed strings, so numbers
                        // are stored as text.
                        sheet.Cell(rowIndex + 2, colNo).Value = grid.readCellString(rowIndex, name);
                    }
                    colNo++;
                }
                book.SaveAs(dialog.FileName);
            }
            MessageUtil.showMessage("HMSVCOMN_12");
        }
    }
}
