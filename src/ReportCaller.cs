/*
 * Outputs one report as a new worksheet in an .xlsx file and optionally opens it. The query is the
 * reportId section of sql/REPORT.sql, with fieldAry items bound as p0, p1 and so on. An existing
 * file keeps its sheets and gains one more.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;

using ClosedXML.Excel;

namespace torrelio
{
    public class ReportCaller
    {
        /// <summary>
        /// 帳票 reportId（sql/REPORT.sql、fieldAry を @p0..）を .xlsx へ 1 伝票 1 シートで出力する。
        /// fieldAry[2] 伝票№、[5] 印字名、[6] ファイル名（空: outputPath 下）。該当なしは false
        /// </summary>
        public static bool outputReport(String reportId, bool preview, ArrayList fieldAry, bool option)
        {
            Hashtable values = new Hashtable();
            // fieldAry[0] binds to @p0 and so on; a script may use any subset.
            for (int i = 0; i < fieldAry.Count; i++)
            {
                values["p" + i] = fieldAry[i];
            }
            DataTable table = DbUtil.selectTable(DbUtil.getScript("REPORT", reportId), values);
            if (table.Rows.Count < 1)
            {
                return false;
            }
            // fieldAry needs at least seven items, and a null item here throws.
            String filename = fieldAry[6].ToString();
            if ("".Equals(filename))
            {
                // outputPath is prefixed as is, so it needs its own trailing separator. E.g.
                // "out/", report R1 and slip 123 give out/R1_123.xlsx.
                filename = ConfigUtil.getAppConfig("outputPath") + reportId + "_" + fieldAry[2] + ".xlsx";
            }
            // Creates missing folders; existing ones are left as they are.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
            using (XLWorkbook book = File.Exists(filename) ? new XLWorkbook(new MemoryStream(File.ReadAllBytes(filename))) : new XLWorkbook())
            {
                String sheetName = fieldAry[2].ToString();
                // Repeated slip numbers get underscores: 123, then 123_, then 123__.
                while (book.Worksheets.Contains(sheetName))
                {
                    sheetName += "_";
                }
                IXLWorksheet sheet = book.Worksheets.Add(sheetName);
                // Row 1 holds the print name, row 2 the column names, and data starts at row 3.
                sheet.Cell(1, 1).Value = fieldAry[5];
                for (int colNo = 0; colNo < table.Columns.Count; colNo++)
                {
                    sheet.Cell(2, colNo + 1).Value = table.Columns[colNo].ColumnName;
                    for (int rowNo = 0; rowNo < table.Rows.Count; rowNo++)
                    {
                        sheet.Cell(rowNo + 3, colNo + 1).Value = DbUtil.getDbString(table.Rows[rowNo][colNo]);
                    }
                }
                book.SaveAs(filename);
            }
            if (preview)
            {
                try
                {
                    Process.Start(filename);
                }
                catch (Win32Exception)
                {
                    // Mono は .xlsx を関連付けで開かない: デスクトップの xdg-open で開く
                    Process.Start("xdg-open", "\"" + filename + "\"");
                }
            }
            return true;
        }
    }
}
