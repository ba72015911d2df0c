/*
 * Drives a list screen for rows keyed by den_no: it configures the grid and filter groups from
 * flags, runs searches, colours rows, exports to Excel, imports a workbook into work tables and
 * prints reports. initCustom runs first and reads many "99" code settings, which decide which
 * columns, groups and buttons exist and set the fields that later methods check, such as
 * importType, reportFlg and sirPrintMng. Import reads the first sheet row by row inside one
 * transaction, inserts detail and header work rows through scripts, and then searches again.
 * report and clearPrint both reduce the checked grid rows to distinct den_no values, act once per
 * number, and then refresh the list.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

using ClosedXML.Excel;

namespace torrelio
{
    /// <summary>
    /// List logic for the BASV0440 screen. The base ViewListLogic calls the overrides below
    /// (initCustom, setSearchCond, getSearchForm, isDirectSearch), and the form calls the public
    /// methods dispatch, export, import, report and clearPrint.
    /// </summary>
    public class BASV0440Logic : ViewListLogic
    {
        // 生産
        private bool seisanJucyu = false;
        // パラメータ連動
        private bool pCmb = false;
        // 受発注連動
        private bool juhaSync = false;
        /// <summary>
        /// Number of decimal places read from the "sir-tn-dec" setting. Only the value 2 changes
        /// the tanka column type; any other value, or text that does not parse (which leaves 0),
        /// keeps the default type.
        /// </summary>
        private int tankaDecSize = 0;
        /// <summary>
        /// Set on the first call to settingTanka so the column type is set only once, even if the
        /// method is called again.
        /// </summary>
        private bool tankaSettingFlg = false;
        /// <summary>
        /// Taken from "sir-kb-ymd". It chooses whether the ans_nonyu_ymd column is shown, and it is
        /// also passed to the scripts as the sir_kb_ymd session value ("1" or "0").
        /// </summary>
        private bool sirKiboYmd = false;
        /// <summary>
        /// Raw value of the "imp-v0440" setting. Any non-empty value shows the import button, but
        /// import only acts when the value is "1".
        /// </summary>
        private string importType = "";
        /// <summary>
        /// Taken from "repo-v0440". When set, the report group is shown and the grid gets an
        /// editable sel_flg checkbox column for choosing rows.
        /// </summary>
        private bool reportFlg = false;
        /// <summary>
        /// When this and reportFlg are both set, the print-mng group is shown and report runs
        /// updatePrint for each den_no it outputs.
        /// </summary>
        private bool sirPrintMng = false;
        /// <summary>
        /// True when the user passes the "BASV0440.S" auth check. It chooses whether scat_limit is
        /// filled from koumoku6 of that code or left empty.
        /// </summary>
        private bool sokoLimitMode = false;
        
        public BASV0440Logic(BaseSearchForm _thisForm) : base(_thisForm)
        {
        }

        protected override BaseForm getViewForm()
        {
            return new BASV0220();
        }

        /// <summary>
        /// Order matters in this method. Several column widths are changed by fixed amounts and
        /// later read back; for example, the nmbk-v0440 branch moves whatever width biko1 has left
        /// after the jan, prc and sir-kb-ymd adjustments onto hin_nm.
        /// </summary>
        protected override void initCustom()
        {
            // Set by the sir-bun, ttan-v0440 and prc-v0440 branches. If any of them is on, the
            // splitter is moved to 110 near the end so the extra filter rows fit.
            bool changeSplitterDistance = false;

            bool eig = "1".Equals(CodeUtil.getName("99", "sir-eig"));
            pCmb = "1".Equals(CodeUtil.getName("99", "pcmb-0440"));
            juhaSync = "1".Equals(CodeUtil.getName("99", "juha-sync"));
            sirKiboYmd = "1".Equals(CodeUtil.getName("99", "sir-kb-ymd"));
            sirPrintMng = "1".Equals(CodeUtil.getName("99", "sir-prtmng"));
            reportFlg = "1".Equals(CodeUtil.getName("99", "repo-v0440"));
            sokoLimitMode = AuthUtil.checkAuth("BASV0440.S");
            // The scripts read scat_limit. Users without the auth get an empty string instead of
            // the koumoku6 value.
            setSessionLocalString("scat_limit", sokoLimitMode ? CodeUtil.getValue("92", "BASV0440.S", "koumoku6") : "");

            setGroupVisible("eig", eig);
            if (eig)
            {
                // When the eig group is shown, the logged-in user's eig_cd from the session is
                // filled in as the starting filter.
                setFieldString("eig_cd", getSessionString("login_eig_cd"));
            }
            importType = CodeUtil.getName("99", "imp-v0440");
            setSessionLocalString("sir_kb_ymd", sirKiboYmd ? "1" : "0");
            // initValues is filled when another screen opens this one with values, and in that
            // case the rdo_all option is chosen.
            if (thisForm.initValues != null)
            {
                setFieldString("rdo_all", "1");
            }

            // The export button is shown for any non-empty exp-v0440 value. export() then picks
            // the custom workbook only for "1" and the generic grid export otherwise.
            setFieldVisible("btnF03", !"".Equals(CodeUtil.getName("99", "exp-v0440")));
            // An initial search runs unless iken-v0440 is exactly "0", so an empty or missing
            // setting also searches on open.
            if (!"0".Equals(CodeUtil.getName("99", "iken-v0440")))
            {
                search(false);
            }
            BaseGrid grdList = (BaseGrid)thisForm.getControl("grdList");
            // 価格公開
            if ("1".Equals(CodeUtil.getName("99", "av-sir-mod")))
            {
                // 非表示に 価格非公開
                setListColVisible("grdList", new string[] { "tanka" }, false, false);
            }
            else
            {
                // 表示とする 価格公開
                setListColVisible("grdList", new string[] { "tani", "kingaku", "meisai_biko", "tankaf2" }, false, false);
                // The columns hidden above give their space to name, biko1 and sir_nm: 65 + 145 +
                // 60 pixels.
                grdList.Columns["hin_nm"].Width += 65;
                grdList.Columns["biko1"].Width += 145;
                grdList.Columns["sir_nm"].Width += 60;
            }
            // 仕入分類
            if ("1".Equals(CodeUtil.getName("99", "sir-bun")))
            {
                // The condition inside only repeats the test of the if, so the sir-bun group is
                // simply made visible here.
                setGroupVisible("sir-bun", "1".Equals(CodeUtil.getName("99", "sir-bun")));
                changeSplitterDistance = true;
            }
            // パラメータ連動
            BaseTextBox catCd = (BaseTextBox)thisForm.getControl("cat_cd");
            // When parameter linking is off, the parent code is also cleared, so cat_cd is no
            // longer tied to a parent field.
            catCd.ParentConnectMode = pCmb;
            if (!pCmb)
            {
                catCd.ParentCode = null;
            }
            // 単明取込表示
            setFieldVisible("tok_tan", "1".Equals(CodeUtil.getName("99", "ttan-v0440")));
            setFieldVisible("lb_nytan", "1".Equals(CodeUtil.getName("99", "ttan-v0440")));
            if ("1".Equals(CodeUtil.getName("99", "ttan-v0440")))
            {
                changeSplitterDistance = true;
            }
            seisanJucyu = "1".Equals(CodeUtil.getName("99", "seisan-ju"));
            setGroupVisible("seisan-ju", seisanJucyu);
            // Receive/order linking swaps the layout: it hides hacyu_zan, tanka and hacyu_su,
            // shows tok_nm 125 wider in their place, and hides the nouki group.
            if (juhaSync)
            {
                setListColVisible("grdList", new string[] { "hacyu_zan", "tanka", "hacyu_su" }, false, false);
                grdList.Columns["tok_nm"].Visible = true;
                grdList.Columns["tok_nm"].Width += 125;
                setGroupVisible("nouki", false);
            }
            setGroupVisible("tok", juhaSync);
            // The jucyu_no filter is needed by both the linked mode and the production mode, so it
            // is shown if either one is on.
            setGroupVisible("jucyu_no", juhaSync || seisanJucyu);
            if ("" != CodeUtil.getName("99", "sir-tn-dec"))
            {
                // Decimal places for tanka are set only when sir-tn-dec holds a value;
                // settingTanka then parses that value.
                settingTanka();
            }
            if ("1".Equals(CodeUtil.getName("99", "hin-jan")) && "1" != CodeUtil.getName("99", "njan-v0440"))
            {
                // When the jan_cd column stays visible, biko1 gives up 120 pixels to make room for
                // it; otherwise jan_cd is hidden.
                grdList.Columns["biko1"].Width -= 120;
            }
            else
            {
                setListColVisible("grdList", new string[] { "jan_cd" }, false, false);
            }
            if ("1".Equals(CodeUtil.getName("99", "prc-v0440")))
            {
                // Showing prc_sts takes 90 pixels from biko1 and adds a filter group, which also
                // moves the splitter.
                grdList.Columns["biko1"].Width -= 90;
                setGroupVisible("prc_sts", true);
                changeSplitterDistance = true;
            }
            else
            {
                setListColVisible("grdList", new string[] { "prc_sts" }, false, false);
                setGroupVisible("prc_sts", false);
            }
            if (sirKiboYmd)
            {
                // The ans_nonyu_ymd column is kept only when sirKiboYmd is on, and it takes 90
                // pixels from biko1.
                grdList.Columns["biko1"].Width -= 90;
            }
            else
            {
                setListColVisible("grdList", new string[] { "ans_nonyu_ymd" }, false, false);
            }
            // The import button appears only when an import type is set.
            setFieldVisible("btnSF01", !"".Equals(importType));
            if (changeSplitterDistance)
            {
                ((SplitContainer)thisForm.getControl("splitContainer1")).SplitterDistance = 110;
            }
            // 品目コード表示
            if ("1".Equals(CodeUtil.getName("99", "hcd-v0440")))
            {
                // Default item-code width. If koumoku2 holds a number, hin_cd is set to that width
                // and hin_nm shrinks by the same amount. For example, a value of 150 makes hin_cd
                // 150 and takes 150 from hin_nm. Without koumoku2, hin_cd keeps its own width but
                // hin_nm still shrinks by 195.
                int tmpHcdWidth = 195;
                String tmpWidth = CodeUtil.getValue("99", "hcd-v0440", "koumoku2");
                if (!String.IsNullOrEmpty(tmpWidth))
                {
                    // If koumoku2 is not a number, TryParse leaves 0. In that case hin_cd is set
                    // to width 0 and hin_nm is left unchanged.
                    Int32.TryParse(tmpWidth, out tmpHcdWidth);
                    grdList.Columns["hin_cd"].Width = tmpHcdWidth;
                }
                grdList.Columns["hin_nm"].Width -= tmpHcdWidth;
            }
            else
            {
                setListColVisible("grdList", new string[] { "hin_cd" }, false, false);
            }
            if ("1".Equals(CodeUtil.getName("99", "nmbk-v0440")))
            {
                // The width is read before biko1 is hidden, so its current width, after the
                // earlier reductions, is added to hin_nm.
                int biko1Width = grdList.Columns["biko1"].Width;
                setListColVisible("grdList", new string[] { "biko1" }, false, false);
                grdList.Columns["hin_nm"].Width += biko1Width;
            }
            if ("1".Equals(CodeUtil.getName("99", "vbk2-v0440")))
            {
                // biko2's expected base width. A koumoku2 value of 80 narrows biko2 by 110 - 80 =
                // 30, and sir_nm gives up 80 instead of 110.
                int biko2Width = 110;
                String tmpBiko2Width = CodeUtil.getValue("99", "vbk2-v0440", "koumoku2");
                if (!String.IsNullOrEmpty(tmpBiko2Width))
                {
                    biko2Width = Int32.Parse(tmpBiko2Width);
                    grdList.Columns["biko2"].Width -= 110 - biko2Width;
                }
                grdList.Columns["sir_nm"].Width -= biko2Width;
            }
            else
            {
                setListColVisible("grdList", new string[] { "biko2" }, false, false);
            }
            // 発注書印刷
            if ("1".Equals(CodeUtil.getName("99", "prtd-v0440")))
            {
                // Showing print_ymd takes 90 pixels from sir_nm.
                grdList.Columns["sir_nm"].Width -= 90;
            }
            else
            {
                setListColVisible("grdList", new string[] { "print_ymd" }, false, false);
            }

            // sel_flg is hidden by default and only shown again below when reports are on.
            setListColVisible("grdList", new string[] { "sel_flg" }, false, false, false);

            // 帳票
            setGroupVisible("report", reportFlg);
            setGroupVisible("print-mng", reportFlg && sirPrintMng);
            if (reportFlg)
            {
                // The grid is made editable and sel_flg is set as its checkbox column, so rows can
                // be ticked for report and clearPrint, which read the checked den_no and row_no
                // values.
                grdList.CheckboxId = "sel_flg";
                grdList.ReadOnly = false;
                setListColVisible("grdList", new string[] { "sel_flg" }, true, false, false);
                // hin_nm gives up 30 pixels for the checkbox column.
                grdList.Columns["hin_nm"].Width -= 30;
                // Report output starts in preview mode. report() can still turn preview off when
                // koumoku10 of the chosen code is set.
                setFieldString("preview_flg", "1");
            }
        }

        /// <summary>
        /// 単価設定
        /// </summary>
        private void settingTanka()
        {
            // Guard so that a second call does nothing.
            if (tankaSettingFlg)
            {
                return;
            }
            tankaSettingFlg = true;
            Int32.TryParse(CodeUtil.getName("99", "sir-tn-dec"), out tankaDecSize);
            if (tankaDecSize > 0)
            {
                String[] fields = { "tanka" };
                String typeChar = "";
                BaseGrid grdList = (BaseGrid)thisForm.getControl("grdList");
                // Only 2 decimal places has a column type ("f2"). For any other count typeChar
                // stays empty and the loop below is skipped.
                switch (tankaDecSize) {
                    case 2:
                        typeChar = "f2";
                        break;
                    default:
                        break;
                }
                if (!String.IsNullOrEmpty(typeChar))
                {
                    // Only tanka is listed now; the array lets more price columns share the same
                    // type.
                    foreach (String field in fields) {
                        grdList.settingColType(field, typeChar);
                    }
                }
            }
        }

        // キーの項目名取得
        protected override string getKeyFieldId()
        {
            // den_no is the key, so one key can cover several grid rows (row_no). For this reason
            // report and clearPrint remove duplicate den_no values.
            return "den_no";
        }
        
        protected override void setSearchCond()
        {
            // zan_flg is "1" only when the rdo_zan option is chosen, and an empty string
            // otherwise, including when rdo_all is chosen.
            setSessionLocalString("zan_flg", "1".Equals(getFieldString("rdo_zan")) ? "1" : "");
            setSessionLocalString("sir_nm", sqlString(getFieldString("sir_nm")));
            setSessionLocalString("biko1", sqlString(getFieldString("biko1")));
        }     
        
        protected override ISearchForm getSearchForm(string procId)
        {
            // Each lookup opens its own search form, which writes back directly through
            // searchWithParams. The method always returns null, so the base class gets no form to
            // handle.
            if ("sir_cd".Equals(procId)) {
                searchSir();
            } else if ("hin_cd".Equals(procId)) {
                searchHin();
            } else if ("tok_cd".Equals(procId)) {
                searchTok();
            }
            return null;
        }

        /// <summary>
        /// paramAry[1] holds the action name and element 0 is not read, so the array needs at least
        /// two elements. Unknown names do nothing.
        /// </summary>
        public void dispatch(string[] paramAry)
        {
            if ("setting_list".Equals(paramAry[1]))
            {
                settingList();
            }
            else if ("search_tok".Equals(paramAry[1]))
            {
                searchTok();
            }
            else if ("search_hin".Equals(paramAry[1]))
            {
                searchHin();
            }
            else if ("search_sir".Equals(paramAry[1]))
            {
                searchSir();
            }
        }

        /// <summary>
        /// Colours the visible rows after a load: rows with nothing left on order are shown grey in
        /// every shown column, and the rest have an overdue due date marked in red.
        /// </summary>
        public void settingList()
        {
            BaseGrid grd = (BaseGrid)thisForm.getControl("grdList");
            if (grd == null){
                return;
            }
            // The shown field names are read once, so each grey row colours every visible column.
            String[] showFields = (String[])grd.getShowFields().ToArray(typeof(String));
            Color bgGray = GlobalInf.getSystemColor("gray");
            Color bgRed = GlobalInf.getSystemColor("red");
            String nowDate = getNowDate();
            foreach (DataGridViewRow dr in grd.Rows)
            {
                if (!dr.Visible)
                {
                    continue;
                }
                // The new-row placeholder has no data and is skipped.
                if (dr.IsNewRow) continue;
                // 残ゼロは灰色
                int zanZero = 0;
                // Text that does not parse, such as an empty value or a decimal like "1.5", leaves
                // zanZero at 0, so that row is also shown grey.
                Int32.TryParse(grd.getCellString(dr.Cells["hacyu_zan"].Value), out zanZero);
                if (zanZero <= 0)
                {
                    foreach (String colName in showFields)
                    {
                        grd.setBackColor(dr, colName, bgGray);
                    }
                    // A grey row is never also checked for the red due date.
                    continue;
                }
                // 納期遅れは赤
                String nouki = grd.readCellString(dr.Index, "nonyu_ymd");
                // This compares strings in the same format as getNowDate, so the comparison
                // matches date order. A due date earlier than today is painted red.
                if (!String.IsNullOrEmpty(nouki) && nouki.CompareTo(nowDate) < 0)
                {
                    grd.setBackColor(dr, "nonyu_ymd", bgRed);
                }
            }
        }

        private void searchTok()
        {
            // Each search helper creates the picker form by name. searchWithParams receives the
            // name field that passes the typed text and the code field that gets the chosen value.
            BaseSearchForm form = (BaseSearchForm)AssemblyUtil.createInstance("BASV8020");
            searchWithParams(form, new string[] { "tok_nm" }, "tok_cd");
        }

        private void searchSir()
        {
            BaseSearchForm form = (BaseSearchForm)AssemblyUtil.createInstance("BASV8030");
            searchWithParams(form, new string[] { "sir_nm" }, "sir_cd");
        }

        private void searchHin()
        {
            BaseSearchForm form = (BaseSearchForm)AssemblyUtil.createInstance("BASV8010");
            searchWithParams(form, new string[] { "hin_nm" }, "hin_cd");
        }
        private string getExportFilename(string sTitle)
        {
            string outputFilename = "";
            // Returns the chosen path, or "" on cancel; export() treats "" as stop.
            SaveFileDialog dialog = new SaveFileDialog();

            dialog.Filter = "エクセル形式(*.xlsx)|*.xlsx|すべてのファイル(*.*)|*.*";
            // FilterIndex is 1-based, so 1 selects the .xlsx filter at the start.
            dialog.FilterIndex = 1;
            dialog.Title = sTitle;
            // 【ダイアログのボックスを閉じる前に現在のディレクトリを復元するようにする】
            dialog.RestoreDirectory = true;
            // Choosing an existing file asks before replacing it.
            dialog.OverwritePrompt = true;
            dialog.CheckPathExists = true;

            if (dialog.ShowDialog() != DialogResult.OK)
                return outputFilename;

            outputFilename = dialog.FileName;

            return outputFilename;
        }
        
        public void export()
        {
            // With exp-v0440 set to "1", a fixed 12-column workbook is built from a new query. Any
            // other value falls back to the generic export of the grid as shown.
            if ("1".Equals(CodeUtil.getName("99", "exp-v0440")))
            {
                String filename = getExportFilename("作成するファイルを指定してください");
                if("".Equals(filename)){
                    return;
                }
                doExport(filename);
                return;
            }
            ExportUtil.outputExcel((BaseGrid)(thisForm.getControl("grdList")));
        }

        private void setCellValue(IXLWorksheet oSheet, int rowNo, int colNo, Object oValue, Boolean comma)
        {
            if (comma)
            {
                // "#,##0" shows thousands separators with no decimals, so 12345.6 appears as
                // 12,346. The format is set before the shared value setter runs.
                oSheet.Cell(rowNo, colNo).Style.NumberFormat.Format = "#,##0";
            }
            setCellValue(oSheet, rowNo, colNo, oValue);
        }

        private void setCellValue(IXLWorksheet oSheet, int rowNo, int colNo, Object oValue)
        {
            oSheet.Cell(rowNo, colNo).Value = oValue;
        }

        private void setCellString(IXLWorksheet oSheet, int rowNo, int colNo, Object oValue)
        {
            // "@" is Excel's text format, applied before the value is written.
            oSheet.Cell(rowNo, colNo).Style.NumberFormat.Format = "@";
            setCellValue(oSheet, rowNo, colNo, oValue);
        }

        /// <summary>
        /// 出力（エクセル）
        /// </summary>
        private bool doExport(string outputFilename)
        {
            // ExcelIO宣言
            XLWorkbook oWorkBook = null;
            // Row 1 gets the creation date, row 2 the headers, and data starts at row 3. Returns
            // true only after SaveAs succeeds.
            IXLWorksheet oSheet = null;

            // Excelクローズ可否
            bool ret = false;

            // The workbook is disposed in the finally block on every path, including the early
            // return when there are no rows.
            try
            {
                oWorkBook = new XLWorkbook();
                oSheet = oWorkBook.Worksheets.Add("Sheet1");
                // DB検索
                setInput();
                // The current screen inputs are applied and the same load_grdList script as the
                // list is run, so the export ignores which grid rows are visible or selected.
                prepareSearch();
                ArrayList listAll = selectScriptList("load_grdList");
                //。検索結果がない場合は処理を抜ける
                if (listAll.Count < 1)
                {
                    MessageUtil.showMessage("HMSVCOMN_05");
                    // MessageUtil shows HMSVCOMN_05 and no file is written, even though a file
                    // name was already chosen.
                    return false;
                }

                // Excel出力明細行Index
                int rowIndex = 1;
                // 作成日時
                setCellValue(oSheet, rowIndex, 1, DateTime.Now.ToString("yyyy/MM/dd"));

                // Each setCellValue writes into rowIndex, so the counter moves on after the date
                // row, after the header row and after every detail row.
                rowIndex++;

                // Excel出力ヘッダ部
                setCellValue(oSheet, rowIndex, 1, "作成日");//作成日
                setCellValue(oSheet, rowIndex, 2, "発注No");//発注No
                setCellValue(oSheet, rowIndex, 3, "行No");//行No
                setCellValue(oSheet, rowIndex, 4, "仕入先名");//仕入先名
                setCellValue(oSheet, rowIndex, 5, "品名");//品名
                setCellValue(oSheet, rowIndex, 6, "仕入単価");//仕入単価
                setCellValue(oSheet, rowIndex, 7, "数量");//数量
                setCellValue(oSheet, rowIndex, 8, "小計");//小計
                setCellValue(oSheet, rowIndex, 9, "希望納期");//希望納期
                setCellValue(oSheet, rowIndex, 10, "発注残");//発注残
                setCellValue(oSheet, rowIndex, 11, "種別");//種別
                setCellValue(oSheet, rowIndex, 12, "合計");//合計
                rowIndex++;

                // ワークシートに明細データを出力
                foreach (Hashtable list in listAll)
                {
                    //作成日
                    setCellString(oSheet, rowIndex, 1, DbUtil.getDbStringNoTrim(list["syori_ymd"].ToString()));
                    //発注No
                    setCellValue(oSheet, rowIndex, 2, DbUtil.getDbStringNoTrim(list["den_no"]));
                    //行No
                    setCellValue(oSheet, rowIndex, 3, DbUtil.getDbStringNoTrim(list["row_no"]));
                    //仕入先名
                    setCellString(oSheet, rowIndex, 4, DbUtil.getDbStringNoTrim(list["sir_nm"]));
                    //品名
                    setCellString(oSheet, rowIndex, 5, DbUtil.getDbStringNoTrim(list["hin_nm"]));
                    //仕入単価
                    setCellValue(oSheet, rowIndex, 6, DbUtil.getDbStringNoTrim(list["tanka"]), true);
                    //数量
                    setCellValue(oSheet, rowIndex, 7, DbUtil.getDbStringNoTrim(list["hacyu_su"]));
                    //小計
                    setCellValue(oSheet, rowIndex, 8, DbUtil.getDbStringNoTrim(list["kingaku"]), true);
                    //希望納期
                    setCellString(oSheet, rowIndex, 9, DbUtil.getDbStringNoTrim(list["nonyu_ymd"]));
                    //発注残
                    setCellValue(oSheet, rowIndex, 10, DbUtil.getDbStringNoTrim(list["hacyu_zan"]));
                    //種別
                    setCellString(oSheet, rowIndex, 11, DbUtil.getDbStringNoTrim(list["syubetsu"]));
                    //合計
                    setCellValue(oSheet, rowIndex, 12, getFieldString("kingaku"), true);
                    // Column 12 gets the screen's kingaku field, not a value from the row, so
                    // every detail row repeats the same total.
                    rowIndex++;
                }

                //枠線を付ける(A2～L2)
                oSheet.Range("A2:L2").Style.Border.SetTopBorder(XLBorderStyleValues.Thin);
                // Only the header row A2:L2 gets a border; the detail rows have none.
                oSheet.Range("A2:L2").Style.Border.SetBottomBorder(XLBorderStyleValues.Thin);
                oSheet.Range("A2:L2").Style.Border.SetLeftBorder(XLBorderStyleValues.Thin);
                oSheet.Range("A2:L2").Style.Border.SetRightBorder(XLBorderStyleValues.Thin);

                //Excelシートサイズ調整
                oSheet.ColumnsUsed().AdjustToContents();

                oWorkBook.SaveAs(outputFilename);
                ret = true;

                // 「出力しました。」メッセージ
                MessageUtil.showMessage("HMSVCOMN_12");
            }
            catch (Exception e)
            {
                // Errors are passed up to the caller after finally disposes the workbook.
                throw e;
            }
            finally
            {
                //イメージ解放（後始末）
                if (oSheet != null)
                {
                    oSheet = null;
                }
                if (oWorkBook != null)
                {
                    oWorkBook.Dispose();
                    oWorkBook = null;
                }
            }
            return ret;
        }

        /// <summary>
        /// openファイルダイアログ
        /// </summary>
        /// <returns>filename</returns>
        private string getOpenFileDialog()
        {
            // Returns the chosen path, or "" on cancel; import() stops on an empty value.
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Filter = "エクセルファイル|*.xlsx|全てのファイル(*.*)|*.*";
            dialog.Title = "ファイルを選択してください。";

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                return dialog.FileName;
            }
            return "";
        }

        private string getCellString(IXLWorksheet oSheet, int rowNo, int colNo)
        {
            string value = "";

            Object oValue = "";
            // For formula cells the cached result is used, so the value is the one last calculated
            // and saved in the file.
            if (oSheet.Cell(rowNo, colNo).HasFormula)
            {
            oValue = oSheet.Cell(rowNo, colNo).CachedValue;
            }
            else
            {
                // Date cells become yyyyMMdd text, the same form as the other dates sent to the
                // scripts.
                if(oSheet.Cell(rowNo, colNo).DataType == XLDataType.DateTime){
                    oValue = oSheet.Cell(rowNo, colNo).GetDateTime().ToString("yyyyMMdd");
                }else{
                oValue = oSheet.Cell(rowNo, colNo).Value;
                }
            }

            // A null value becomes "", so callers never get null.
            if (oValue != null) value = oValue.ToString();
            return value;
        }

        // 取込
        public void import()
        {
            // sir_cd must be filled before a file is chosen; it becomes the session sir_cd for
            // every imported row.
            string[] checkItemAry = { "sir_cd" };
            if (!checkNeedItems(checkItemAry))
            {
                return;
            }

            string filename = getOpenFileDialog();
            if (String.IsNullOrEmpty(filename))
            {
                return;
            }
            try
            {
                cursorWait(thisForm);
                // A session is created before the import; the cursor goes back to normal in
                // finally even if the import throws.
                createSession();
                // Only importType "1" is handled. For any other value the file is chosen but
                // nothing is read and no search runs.
                if ("1".Equals(importType))
                {
                    doImportType1(filename);
                    search(false);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                cursorNormal(thisForm);
            }
        }

        /// <summary>
        /// 取込（タイプ1）
        /// </summary>
        /// <param name="sFilename">ファイル名</param>
        private void doImportType1(string sFilename)
        {
            // トランザクションフラグ
            bool isExec = false;
            // Stays -1 until a detail row fails. Then it holds that spreadsheet row number, and
            // the catch block shows it in HMSVCOMN_23.
            int lineNo = -1;

            FileStream fs = null;
            XLWorkbook oWorkBook = null;
            IXLWorksheet oSheet = null;

            try
            {
                // FileShare.ReadWrite lets the file open while another process still has it open
                // for writing, for example when it is open in Excel.
                fs = new FileStream(sFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                oWorkBook = new XLWorkbook(fs,XLEventTracking.Disabled);
                // Only the first worksheet is read.
                oSheet = oWorkBook.Worksheet(1);

                String nowDate = getNowDate();
                setSessionLocalString("sir_cd", getFieldString("sir_cd"));
                setSessionLocalString("syori_ymd", nowDate);

                // Fixed column layout of the import sheet (1-based): item code in 4, name in 5,
                // quantity in 6 and amount in 7.
                int shinCol = 2;
                int sirCol = 3;
                int hinCol = 4;
                int suCol = 6;
                int kinCol = 7;
                int hinNmCol = 5;
                int biko2Col = 8;
                int biko3Col = 9;
                int tmpLoopIndex = hinCol;
                // Scans row 1 from the item column to the first empty cell; tmpLoopIndex is not
                // used after the loop.
                int lastColUsed = oSheet.ColumnCount();
                while (tmpLoopIndex <= lastColUsed)
                {
                    string sirCd = getCellString(oSheet, 1, tmpLoopIndex);
                    if (String.IsNullOrEmpty(sirCd))
                    {
                        break;

                    }
                    tmpLoopIndex++;
                }

                // The planned arrival date is the first Wednesday strictly after today. On a
                // Tuesday it is the next day; on a Wednesday it is seven days later, because
                // counting starts from tomorrow.
                DateTime nyukaDate = DateTime.Now.AddDays(1);
                while (nyukaDate.DayOfWeek != DayOfWeek.Wednesday)
                {
                    nyukaDate = nyukaDate.AddDays(1);
                }
                string nyukaYoteiYmd = nyukaDate.ToString("yyyyMMdd");
                setSessionLocalString("nyuka_yotei_ymd", nyukaYoteiYmd);
                //明細行
                int detailStart = 2;
                // Row 1 is the header, so details run from row 2 to the last used row. detailStart
                // and excelRow move together, and detailStart is used as the row number in error
                // messages.
                int excelRow = 2;
                int detailEnd = oSheet.LastRowUsed().RowNumber();
                // Everything from here to commitTran runs in one transaction. isExec marks that
                // rollbackTran is needed if anything fails.
                beginTran();
                isExec = true;
                //明細取得
                String oldSir = "";
                int rowNo = 0;
                String oldHin = "";
                int oldKingaku = 0;
                while (detailStart <= detailEnd)
                {
                    try
                    {
                        String tmpShin = getCellString(oSheet, excelRow, shinCol);
                        String tmpSir = getCellString(oSheet, excelRow, sirCol);
                        String tmpHin = getCellString(oSheet, excelRow, hinCol);
                        String tmpHinNm = getCellString(oSheet, excelRow, hinNmCol);
                        String tmpSuryo = getCellString(oSheet, excelRow, suCol);
                        String tmpKingaku = getCellString(oSheet, excelRow, kinCol);
                        String tmpBiko2 = getCellString(oSheet, excelRow, biko2Col);
                        String tmpBiko3 = getCellString(oSheet, excelRow, biko3Col);
                        int tmpKin = 0;
                        int tmpSu = 0;
                        int tmpTan = 0;
                        Int32.TryParse(tmpKingaku, out tmpKin);
                        // Amount and quantity must be whole numbers. Decimal or non-numeric text
                        // leaves 0, but the raw text is still stored in hacyu_su and kingaku.
                        Int32.TryParse(tmpSuryo, out tmpSu);
                        // The unit price is the amount divided by the quantity. A zero or blank
                        // quantity leaves it 0, so such a row (a blank row too) is still inserted.
                        // Example: an amount of 1000 with a quantity of 4 stores 250.
                        tmpTan = tmpSu == 0 ? 0 : tmpKin / tmpSu;
                        // The header total adds up the amounts. For example, rows of 1000 and 600
                        // give a total of 1600 before the header is inserted.
                        oldKingaku += tmpKin;
                        // Integer division drops the remainder, so an amount of 1000 with a
                        // quantity of 3 stores 333.
                        String tmpTanka = tmpTan.ToString();
                        // row_no starts at 0 and goes up by one for each inserted row, blank rows
                        // included.
                        setSessionLocalString("row_no", sqlNullValue(rowNo.ToString()));
                        setSessionLocalString("hin_cd", sqlString(tmpHin));
                        setSessionLocalString("hin_nm", sqlString(tmpHinNm));
                        setSessionLocalString("hacyu_su", sqlString(tmpSuryo));
                        setSessionLocalString("tanka", sqlString(tmpTanka));
                        setSessionLocalString("kingaku", sqlString(tmpKingaku));
                        updateScript("insertDetailWork_type2");
                        rowNo++;
                    }
                    catch (Exception e)
                    {
                        // Records which spreadsheet row failed before the error goes on to the
                        // outer handler.
                        lineNo = detailStart;
                        throw e;
                    }
                    detailStart++;
                    excelRow++;
                    // After the last row the session hin_cd, hin_nm, jucyu_su and row_no are
                    // overwritten with final values before the header insert.
                    if (detailStart > detailEnd)
                    {
                        setSessionLocalString("hin_cd", "");
                        setSessionLocalString("hin_nm", "");
                        setSessionLocalString("jucyu_su", "");
                        setSessionLocalString("row_no", sqlNullValue(rowNo.ToString()));
                        setSessionLocalString("hin_cd", oldHin);
                        setSessionLocalString("hin_nm", oldSir);
                        setSessionLocalString("jucyu_su", "1");
                    }
                }
                // The header's zeinuki_gaku is the sum of the parsed row amounts added up in the
                // loop.
                setSessionLocalString("zeinuki_gaku", oldKingaku.ToString());
                updateScript("insertHeaderWork_type2");

                // After the header insert the scripts run in a fixed order: commitWork, then
                // getNewDenNo, whose new_den result is stored as hacyu_no, then the amount and tax
                // updates on the work rows, and last deleteImportWork. Everything is committed
                // together.
                updateScript("commitWork");
                selectScript("getNewDenNo");
                setSessionLocalString("hacyu_no", getSessionString("new_den"));
                updateScript("updKingaku");
                updateScript("updWorkKazei");
                updateScript("updWorkZei");
                updateScript("updWorkZeikomi");
                rowNo = 0;
                updateScript("deleteImportWork");
                commitTran();
                isExec = false;
                MessageUtil.showMessage("HMSVCOMN_01");
            }
            catch (Exception e)
            {
                // Rolls back only when the transaction is still open, so an error while opening
                // the file leads to no rollback.
                if (isExec)
                {
                    rollbackTran();
                    isExec = false;
                }
                if (lineNo >= 0)
                {
                    MessageUtil.showMessage("HMSVCOMN_23", new string[] { lineNo.ToString() });
                }
                throw e;
            }
            finally
            {
                // The workbook is disposed before the stream it was read from is closed.
                if (oWorkBook != null)
                {
                    oWorkBook.Dispose();
                }
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
            }
        }

        protected override bool isDirectSearch()
        {
            // Direct search is on unless dken-v0440 is exactly "0".
            return !"0".Equals(CodeUtil.getName("99", "dken-v0440"));
        }
        /// <summary>
        /// 帳票
        /// </summary>
        public void report ()
        {
            try
            {
                // han_name selects a "16" code entry. If it does not resolve, focus returns to
                // that field and nothing is printed.
                Hashtable outputHash = CodeUtil.getObject("16", getFieldString("han_name"));
                if (outputHash == null)
                {
                    focusField("han_name");
                    return;
                }

                ArrayList resultAry = getListFieldCheckedValues("grdList", new string[] { "den_no", "row_no" });
                if (resultAry.Count < 1)
                {
                    MessageUtil.showMessage("HMSVCOMN_17");
                    return;
                }
                // The preview choice is read before the confirmation dialog. A Cancel there stops
                // before the cursor or session change.
                bool preview = "1".Equals(getFieldString("preview_flg"));
                if (MessageUtil.showMessage("HMSVCOMN_11") == DialogResult.Cancel)
                {
                    return;
                }
                cursorWait(thisForm);
                createSession();

                String baseFilename = ConfigUtil.getAppConfig("outputPath");
                String userName = CodeUtil.getName("16", getFieldString("han_name"));
                // Several checked rows can share one den_no, so the numbers are reduced to
                // distinct values in their first-seen order, and one report set is produced per
                // number.
                ArrayList denList = new ArrayList();
                // 伝票№ごとに出力
                foreach (Hashtable row in resultAry)
                {
                    String denNo = row["den_no"].ToString();
                    if (!denList.Contains(denNo))
                    {
                        denList.Add(denNo);
                    }
                }
                foreach (String denNo in denList)
                {
                    ArrayList fieldAry = new ArrayList();
                    // The report takes ten positional parameters: index 2 is den_no, 5 the user
                    // name, 6 the output file name and 7 the koumoku6 value. The others stay
                    // empty.
                    fieldAry.Add("");
                    fieldAry.Add("");
                    fieldAry.Add(denNo);
                    fieldAry.Add("");
                    fieldAry.Add("");
                    fieldAry.Add(userName);
                    fieldAry.Add("");
                    fieldAry.Add("");
                    fieldAry.Add("");
                    fieldAry.Add("");
                    string customFilename = "";
                    string optional = String.Empty;
                    // Any value in koumoku10 turns preview off for this number and every later
                    // one.
                    if (!String.IsNullOrEmpty(getNullString(outputHash["koumoku10"])))
                    {
                        preview = false;
                    }
                    string tmpSakujo = DbUtil.getDbString(outputHash["koumoku6"]);
                    fieldAry[7] = tmpSakujo;
                    // koumoku1 to koumoku4 list the reports to print, in order. The loop stops at
                    // the first empty entry or at the first outputReport that returns false.
                    for (int index = 1; index < 5; index++)
                    {
                        optional = getNullString(outputHash["koumoku" + getNullString(index)]);
                        if (!String.IsNullOrEmpty(optional))
                        {
                            String sir_kojo = userName;
                            String sakujo = tmpSakujo;
                            // An entry may be "id:name:value". For example "R1:X:Y" prints report
                            // R1 with X at index 5 and Y at index 7. A bare "R1" keeps the user
                            // name and koumoku6.
                            String[] opAry = optional.Split(':');
                            if (opAry.Length > 1)
                            {
                                optional = opAry[0];
                                sir_kojo = getNullString(opAry[1]);
                                if (opAry.Length > 2)
                                {
                                    sakujo = getNullString(opAry[2]);
                                }
                            }
                            fieldAry[5] = sir_kojo;
                            fieldAry[7] = sakujo;
                            Hashtable fileOptionHash = CodeUtil.getObject("92", optional);
                            if (fileOptionHash != null)
                            {
                                // The file name is outputPath + han_name + "_" + the date with
                                // dashes + a fixed suffix. Inserting at 6 before 4 keeps the
                                // second position valid, so yyyyMMdd becomes yyyy-MM-dd.
                                customFilename = baseFilename + getNullString(fileOptionHash["han_name"]) + "_" + getNowDate().Insert(6, "-").Insert(4, "-") + "_範囲指定一括出力.xlsx";
                            }
                            else
                            {
                                // When the id has no "92" code entry, an empty file name is
                                // passed.
                                customFilename = "";
                            }
                            fieldAry[6] = customFilename;
                            if (!ReportCaller.outputReport(optional, preview, fieldAry, false))
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    // updatePrint is committed for each den_no after its report loop, including
                    // when the loop stopped on a failed output.
                    if (sirPrintMng)
                    {
                        setSessionLocalString("w_den_no", denNo);
                        updateScriptCommit("updatePrint");
                    }
                }
                // Reloads the list so the changed print state shows.
                searchNoCheck();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                cursorNormal(thisForm);
            }
        }

        /// <summary>
        /// 印刷済み解除する
        /// </summary>
        public void clearPrint ()
        {
            try
            {
                // Needs at least one checked row. After confirmation each distinct den_no gets its
                // own committed clearPrint call, so numbers already done stay cleared if a later
                // one fails.
                ArrayList resultAry = getListFieldCheckedValues("grdList", new string[] { "den_no", "row_no" });
                if (resultAry.Count < 1)
                {
                    MessageUtil.showMessage("HMSVCOMN_17");
                    return;
                }

                if (MessageUtil.showMessage("BASV0440_01") != DialogResult.OK)
                {
                    return;
                }
                cursorWait(thisForm);
                // 伝票№ごとに解除
                ArrayList denList = new ArrayList();
                foreach (Hashtable row in resultAry)
                {
                    String denNo = row["den_no"].ToString();
                    if (!denList.Contains(denNo))
                    {
                        denList.Add(denNo);
                    }
                }
                foreach (String denNo in denList)
                {
                    setSessionLocalString("w_den_no", denNo);
                    updateScriptCommit("clearPrint");
                }
                searchNoCheck();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                cursorNormal(thisForm);
            }
        }
    }
}
