/*
 * UI tests that drive the BASV0440 screen the way a user would, against a database rebuilt from
 * the schema script before every test. Each test opens the form non-modally, sets fields through
 * its logic object, and presses function buttons with PerformClick. Modal dialogs that a click
 * raises are answered by a timer queued beforehand with answer. Messages seen along the way
 * collect in the shared messages list, and results are checked in the grid, the database tables
 * and the written Excel files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using ClosedXML.Excel;
using Xunit;

namespace torrelio
{
    // 画面を Program と同じく開き、ボタンで操作する。ダイアログには answer の順に答える
    public class BASV0440Test : IDisposable
    {
        /// <summary>
        /// Holds one "caption message" entry for each dialog answered through press, in the order
        /// the dialogs appeared; xUnit creates a new instance per test, so the list starts empty
        /// each time.
        /// </summary>
        private ArrayList messages = new ArrayList();

        public BASV0440Test()
        {
            // Drops and recreates the public schema, then loads the script, so every test sees the
            // same seed data. The script path is relative to the test process's working directory.
            DbUtil.execute("drop schema public cascade; create schema public; " + File.ReadAllText("../../../../db/torrelio.sql"), new Hashtable());
            Program.login();
        }

        public void Dispose()
        {
            // The open forms are copied first because disposing a form removes it from
            // Application.OpenForms, and enumerating a collection while it changes throws.
            foreach (Form form in new ArrayList(Application.OpenForms))
            {
                form.Dispose();
            }
        }

        private static void setting(String cd, String value)
        {
            // Writes a setting row (kbn '99') by code. Tests call this before open so the value is
            // already stored when the form is created.
            DbUtil.execute("update m_code set han_name = @value where kbn = '99' and cd = @cd", new Hashtable { { "cd", cd }, { "value", value } });
        }

        private static BASV0440 open()
        {
            BASV0440 form = new BASV0440();
            // Show rather than ShowDialog, so the test keeps control and can click buttons itself.
            form.Show();
            return form;
        }

        private static void click(BaseForm form, String name)
        {
            ((Button)form.getControl(name)).PerformClick();
        }

        private static BaseGrid grid(Form form)
        {
            return (BaseGrid)((BaseForm)form).getControl("grdList");
        }

        private static String[] lines(BaseForm form)
        {
            return grid(form).Rows.Cast<DataGridViewRow>().Select(r => r.Cells["den_no"].Value + "-" + r.Cells["row_no"].Value).ToArray();
        }

        private static DataGridViewRow line(BaseForm form, String denRow)
        {
            // If the key is not listed, IndexOf returns -1 and the Rows indexer throws, which
            // fails the test.
            return grid(form).Rows[Array.IndexOf(lines(form), denRow)];
        }

        private static void doubleClick(Form form, int rowIndex)
        {
            // OnCellDoubleClick is protected, so reflection is used to raise the grid's
            // CellDoubleClick handlers as a real double-click on column 1 of the given row would.
            typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid(form), new Object[] { new DataGridViewCellEventArgs(1, rowIndex) });
        }

        private static ArrayList query(String sql)
        {
            return DbUtil.select(sql, new Hashtable());
        }

        /// <summary>
        /// Must be called before the click that opens a dialog, because PerformClick does not
        /// return until the modal dialog closes. The timer keeps ticking inside the dialog's
        /// message loop and applies the actions in order, one to each new modal form.
        /// </summary>
        private void answer(params Action<Form>[] actions)
        {
            Queue<Action<Form>> queue = new Queue<Action<Form>>(actions);
            ArrayList done = new ArrayList();
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in new ArrayList(Application.OpenForms))
                {
                    // The done list stops a form that is still closing from taking a second
                    // action, and the count check avoids calling Dequeue on an empty queue, which
                    // throws.
                    if (form.Modal && form.Visible && !done.Contains(form) && queue.Count > 0)
                    {
                        done.Add(form);
                        queue.Dequeue()(form);
                    }
                }
                // Stops the timer once every action is used; if fewer dialogs appear than actions
                // were given, it keeps polling.
                timer.Enabled = queue.Count > 0;
            };
            timer.Start();
        }

        // メッセージ（見出しはID）を記録してボタンを押す
        private Action<Form> press(String text)
        {
            return form =>
            {
                // Reads the private msgbox_text field of the dialog by reflection, so each entry
                // reads, for example, "HMSVCOMN_05 " followed by the message body.
                messages.Add(form.Text + " " + form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                // First throws if the dialog has no button with that text, so an unexpected dialog
                // fails the test.
                form.Controls.Cast<Control>().OfType<Button>().First(b => b.Text == text).PerformClick();
            };
        }

        private static Action<Form> file(String path)
        {
            return form =>
            {
                // Types the path into the first ComboBox that accepts free text, then confirms
                // with whichever of Save or Open the dialog shows.
                form.Controls.OfType<ComboBox>().First(c => c.DropDownStyle != ComboBoxStyle.DropDownList).Text = path;
                form.Controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            };
        }

        [Fact]
        public void listsSeedLinesWithRemaining()
        {
            BASV0440 form = open();
            // With no search run, the list holds the three seed lines and the kingaku field reads
            // 7200.
            Assert.Equal(new[] { "1-1", "2-1", "3-1" }, lines(form));
            Assert.Equal("7200", form.logic.getFieldString("kingaku"));
        }

        [Fact]
        public void allRadioAndSupplierNameChangeRows()
        {
            BASV0440 form = open();
            form.logic.setFieldString("rdo_all", "1");
            form.logic.setFieldString("sir_nm", "東京");
            click(form, "btnF01");
            Assert.Equal(new[] { "1-1", "1-2", "3-1" }, lines(form));
            form.logic.setFieldString("sir_nm", "該当なし");
            // The empty search raises one message, so its OK is queued before the click.
            answer(press("OK"));
            click(form, "btnF01");
            Assert.Empty(lines(form));
            Assert.Equal(new[] { "HMSVCOMN_05 該当するデータがありません。" }, messages.ToArray());
        }

        [Fact]
        public void settingListGreysReceivedAndRedsPastDue()
        {
            BASV0440 form = open();
            form.logic.setFieldString("rdo_all", "1");
            click(form, "btnF01");
            foreach (String col in grid(form).getShowFields())
            {
                Assert.Equal(Color.Gray, line(form, "1-2").Cells[col].Style.BackColor);
            }
            Assert.Equal(Color.Red, line(form, "1-1").Cells["nonyu_ymd"].Style.BackColor);
            Assert.NotEqual(Color.Red, line(form, "2-1").Cells["nonyu_ymd"].Style.BackColor);
        }

        [Fact]
        public void settingsChangeColumnsAndGroups()
        {
            // All four settings are stored before open, so the column and group changes must come
            // from reading them while the form is built.
            setting("av-sir-mod", "1");
            setting("hcd-v0440", "0");
            setting("repo-v0440", "0");
            setting("juha-sync", "1");
            BASV0440 form = open();
            String[] shown = grid(form).getShowFields().Cast<String>().ToArray();
            Assert.DoesNotContain("tanka", shown);
            Assert.DoesNotContain("hin_cd", shown);
            Assert.DoesNotContain("sel_flg", shown);
            Assert.DoesNotContain("hacyu_zan", shown);
            Assert.Contains("tok_nm", shown);
            Assert.False(form.getControl("grp_report").Visible);
            Assert.True(form.getControl("grp_tok").Visible);
            Assert.False(form.getControl("grp_nouki").Visible);
        }

        [Fact]
        public void supplierLookupFillsCodeAndNameAndSearches()
        {
            BASV0440 form = open();
            form.logic.setFieldString("sir_nm", "大阪");
            // Starts at -1 so the assertion below fails if the lookup callback never ran.
            int listed = -1;
            // Counts the rows in the lookup dialog, then double-clicks its first row to pick it.
            answer(lookup => { listed = grid(lookup).Rows.Count; doubleClick(lookup, 0); });
            click(form, "btnSir");
            Assert.Equal(1, listed);
            Assert.Equal("S002", form.logic.getFieldString("sir_cd"));
            Assert.Equal("大阪雑貨商事", form.logic.getFieldString("sir_nm"));
            // Choosing the supplier fills code and name and searches again, leaving only order 2.
            Assert.Equal(new[] { "2-1" }, lines(form));
        }

        [Fact]
        public void rowOpensOrderView()
        {
            BASV0440 form = open();
            doubleClick(form, 0);
            // The order view opens non-modally; Single throws unless exactly one BASV0220 is open.
            BASV0220 view = Application.OpenForms.OfType<BASV0220>().Single();
            Assert.Equal("1", view.logic.getFieldString("den_no"));
            Assert.Equal("東京食品株式会社", view.logic.getFieldString("sir_nm"));
            Assert.Equal("5500", view.logic.getFieldString("zeikomi_gaku"));
            // The view shows both lines of order 1, not only the line that was double-clicked.
            Assert.Equal(new[] { "H001", "H002" }, grid(view).Rows.Cast<DataGridViewRow>().Select(r => r.Cells["hin_cd"].Value).ToArray());
        }

        [Fact]
        public void exportWritesFixedLayout()
        {
            String path = Path.GetTempPath() + "fixed.xlsx";
            // Removes any earlier file so the checks below read what this run wrote; File.Delete
            // does nothing if the file is absent.
            File.Delete(path);
            BASV0440 form = open();
            // Two dialogs are answered in turn: the save location, then the completion message.
            answer(file(path), press("OK"));
            click(form, "btnF03");
            IXLWorksheet sheet = new XLWorkbook(path).Worksheet(1);
            Assert.Equal("発注残", sheet.Cell(2, 10).GetString());
            Assert.Equal("合計", sheet.Cell(2, 12).GetString());
            // Headings sit in row 2 and the three lines fill rows 3 to 5.
            Assert.Equal(5, sheet.LastRowUsed().RowNumber());
            Assert.Equal(new[] { "20261201", "1", "1", "東京食品株式会社", "緑茶 500ml", "150", "20", "3000", "20200101", "15", "通常", "7200" },
                Enumerable.Range(1, 12).Select(c => sheet.Cell(3, c).GetString()).ToArray());
        }

        [Fact]
        public void exportWritesListAsShown()
        {
            // Setting value 2 switches export to the grid's own layout: row 1 holds the shown
            // columns' header texts in grid order.
            setting("exp-v0440", "2");
            String path = Path.GetTempPath() + "shown.xlsx";
            File.Delete(path);
            BASV0440 form = open();
            answer(file(path), press("OK"));
            click(form, "btnF03");
            IXLWorksheet sheet = new XLWorkbook(path).Worksheet(1);
            BaseGrid list = grid(form);
            Assert.Equal(list.getShowFields().Cast<String>().Select(c => list.Columns[c].HeaderText).ToArray(),
                sheet.Row(1).CellsUsed().Select(c => c.GetString()).ToArray());
            Assert.Equal("緑茶 500ml", sheet.Cell(2, list.getShowFields().IndexOf("hin_nm") + 1).GetString());
        }

        /// <summary>
        /// Writes a heading in D1 and each row into columns D to G from row 2 on, so each row needs
        /// at least four values. Every call overwrites the same file.
        /// </summary>
        private static String workbook(params Object[][] rows)
        {
            String path = Path.GetTempPath() + "import.xlsx";
            using (XLWorkbook book = new XLWorkbook())
            {
                IXLWorksheet sheet = book.Worksheets.Add("Sheet1");
                sheet.Cell(1, 4).Value = "品目";
                for (int i = 0; i < rows.Length; i++)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        sheet.Cell(i + 2, c + 4).Value = rows[i][c];
                    }
                }
                book.SaveAs(path);
            }
            return path;
        }

        [Fact]
        public void importMakesOneOrderWithAmountsAndTax()
        {
            BASV0440 form = open();
            form.logic.setFieldString("sir_cd", "S003");
            // 空行と数量0の行も明細になる
            answer(file(workbook(new Object[] { "H001", "緑茶", 4, 1000 }, new Object[] { "", "", "", "" }, new Object[] { "H002", "紙コップ", 3, 600 },
                new Object[] { "H003", "ボールペン", 0, 300 })), press("OK"));
            click(form, "btnSF01");
            Hashtable order = (Hashtable)query("select * from t_hacyu where den_no = 1001")[0];
            // Order 1001 is the new order number made by this import.
            Assert.Equal(new Object[] { "S003", 1900, 1900, 190, 2090 }, new[] { order["sir_cd"], order["zeinuki_gaku"], order["kazei_gaku"], order["zei_gaku"], order["zeikomi_gaku"] });
            ArrayList rows = query("select hin_cd, tanka, kingaku, nonyu_ymd from t_hacyu_m where den_no = 1001 order by row_no");
            Assert.Equal(new[] { "H001 250.00 1000", " 0.00 ", "H002 200.00 600", "H003 0.00 300" }, rows.Cast<Hashtable>().Select(r => r["hin_cd"] + " " + r["tanka"] + " " + r["kingaku"]).ToArray());
            String due = DbUtil.getDbString(((Hashtable)rows[0])["nonyu_ymd"]);
            // The delivery date is a Wednesday from 1 to 7 days after today.
            Assert.Equal(DayOfWeek.Wednesday, DateTime.ParseExact(due, "yyyyMMdd", null).DayOfWeek);
            Assert.InRange((DateTime.ParseExact(due, "yyyyMMdd", null) - DateTime.Today).Days, 1, 7);
            // The w_import_m work table is emptied once the import finishes.
            Assert.Empty(query("select * from w_import_m"));
            Assert.Contains("1001-1", lines(form));
        }

        [Fact]
        public void importBadRowRollsBackAndNamesRow()
        {
            BASV0440 form = open();
            form.logic.setFieldString("sir_cd", "S003");
            // The fourth data row has the non-numeric quantity "三"; counting the heading row, it
            // is sheet row 5, which the first message names. Two OK answers cover both messages.
            answer(file(workbook(new Object[] { "H001", "緑茶", 4, 1000 }, new Object[] { "", "", "", "" }, new Object[] { "H002", "紙コップ", 0, 600 },
                new Object[] { "H003", "ボールペン", "三", 300 })), press("OK"), press("OK"));
            click(form, "btnSF01");
            Assert.Equal("HMSVCOMN_23 5行目でエラーが発生しました。", messages[0]);
            Assert.Contains("\"三\"", (String)messages[1]);
            Assert.Equal(2, messages.Count);
            // Nothing beyond the three seed orders remains, and both work tables are empty, so the
            // partly imported order was rolled back.
            Assert.Empty(query("select * from t_hacyu where den_no > 3"));
            Assert.Empty(query("select * from w_import_m"));
            Assert.Empty(query("select * from w_import_h"));
        }

        [Fact]
        public void importNeedsSupplier()
        {
            BASV0440 form = open();
            // Without a supplier code the import stops at the required-field message.
            answer(press("OK"));
            click(form, "btnSF01");
            Assert.Equal(new[] { "HMSVCOMN_02 必須項目を入力してください。" }, messages.ToArray());
        }

        private static void tick(BASV0440 form, params String[] denRows)
        {
            foreach (String denRow in denRows)
            {
                // Sets the selection check box directly in the grid cell.
                line(form, denRow).Cells["sel_flg"].Value = true;
            }
        }

        [Fact]
        public void reportWritesEachOrderAndMarksPrinted()
        {
            String dir = ConfigUtil.getAppConfig("outputPath");
            if (Directory.Exists(dir))
            {
                // Clears the output folder so only files from this run can be found. The folder
                // value is joined to file names without a separator.
                Directory.Delete(dir, true);
            }
            BASV0440 form = open();
            tick(form, "1-1", "2-1");
            // Layout "01" with preview_flg empty writes files directly instead of previewing.
            form.logic.setFieldString("han_name", "01");
            form.logic.setFieldString("preview_flg", "");
            answer(press("OK"));
            click(form, "btnF10");
            String date = DateTime.Today.ToString("yyyy-MM-dd");
            foreach (String report in new[] { "発注書", "発注控" })
            {
                XLWorkbook book = new XLWorkbook(dir + report + "_" + date + "_範囲指定一括出力.xlsx");
                // Both the order sheet and the copy get one worksheet per ticked order, named by
                // den_no; order 1 lists two items in rows 3 and 4.
                Assert.Equal(new[] { "1", "2" }, book.Worksheets.Select(s => s.Name).ToArray());
                Assert.Equal(new[] { "緑茶 500ml", "紙コップ" }, new[] { book.Worksheet("1").Cell(3, 3).GetString(), book.Worksheet("1").Cell(4, 3).GetString() });
                Assert.Equal("紙コップ", book.Worksheet("2").Cell(3, 3).GetString());
            }
            Assert.Equal("控え", new XLWorkbook(dir + "発注控_" + date + "_範囲指定一括出力.xlsx").Worksheet("1").Cell(1, 1).GetString());
            String today = DateTime.Today.ToString("yyyyMMdd");
            // Only the ticked orders get today's print date in the grid.
            Assert.Equal(today, line(form, "1-1").Cells["print_ymd"].Value);
            Assert.Equal(today, line(form, "2-1").Cells["print_ymd"].Value);
            Assert.Equal("", line(form, "3-1").Cells["print_ymd"].Value.ToString());
        }

        [Fact]
        public void reportWithUnknownLayoutFocusesIt()
        {
            BASV0440 form = open();
            tick(form, "1-1");
            // Layout "99" is unknown: no dialog appears, focus moves to han_name and nothing is
            // marked printed.
            form.logic.setFieldString("han_name", "99");
            click(form, "btnF10");
            Assert.Empty(messages);
            // ActiveControl can be a container, such as a group, so its inner active control is
            // compared as well.
            Assert.Same(form.getControl("han_name"), form.ActiveControl is ContainerControl ? ((ContainerControl)form.ActiveControl).ActiveControl : form.ActiveControl);
            Assert.Null(line(form, "1-1").Cells["print_ymd"].Value as String);
        }

        [Fact]
        public void clearPrintClearsTickedOrdersOnly()
        {
            // Every order starts with a print date, so only the cleared one can differ.
            DbUtil.execute("update t_hacyu set print_ymd = '20261201'", new Hashtable());
            BASV0440 form = open();
            tick(form, "2-1");
            answer(press("OK"));
            click(form, "btnF11");
            // After confirming, only order 2, the ticked one, has its print date emptied.
            Assert.Equal(new[] { "1 20261201", "2 ", "3 20261201" }, query("select den_no, print_ymd from t_hacyu order by den_no").Cast<Hashtable>().Select(r => r["den_no"] + " " + r["print_ymd"]).ToArray());
        }
    }
}
