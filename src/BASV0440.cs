/*
 * Order backlog list window: a horizontal split with the condition area above the result grid.
 * Condition fields, radio buttons and the check box are named after the keys that setInput copies
 * into the session, so scripts read them as @name. Buttons carry "method,arg" commands that
 * BaseForm.runCommand dispatches by reflection. Panels named grp_ plus a suffix can be shown or
 * hidden through setGroupVisible, which adds the grp_ prefix.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace torrelio
{
    /// <summary>
    /// 発注残一覧
    /// </summary>
    public class BASV0440 : BaseSearchForm
    {
        public BASV0440()
        {
            Text = "発注残一覧";
            ClientSize = new Size(1280, 720);
            SplitContainer split = new SplitContainer { Name = "splitContainer1", Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, FixedPanel = FixedPanel.Panel1 };
            Controls.Add(split);
            // FixedPanel is Panel1, so the condition area keeps this 90-pixel height when the
            // window resizes.
            split.SplitterDistance = 90;
            FlowLayoutPanel cond = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            split.Panel1.Controls.Add(cond);

            addField(addPanel(cond, "grp_eig"), "営業所", "eig_cd", 50);
            FlowLayoutPanel panel = addPanel(cond, null);
            addField(panel, "仕入先", "sir_cd", 70);
            // Runs "dispatch,search_sir". If the logic's dispatch method takes String[], it
            // receives the whole split array, with "dispatch" at index 0.
            addButton(panel, "btnSir", "…", "dispatch,search_sir");
            addField(panel, null, "sir_nm", 150);
            panel = addPanel(cond, null);
            addField(panel, "品目", "hin_cd", 70);
            addButton(panel, "btnHin", "…", "dispatch,search_hin");
            addField(panel, null, "hin_nm", 150);
            panel = addPanel(cond, "grp_tok");
            addField(panel, "得意先", "tok_cd", 70);
            addButton(panel, "btnTok", "…", "dispatch,search_tok");
            addField(panel, null, "tok_nm", 150);
            // ParentCode 31 is the m_code kbn whose codes become suggestions when
            // ParentConnectMode is turned on.
            addField(addPanel(cond, "grp_sir-bun"), "仕入分類", "cat_cd", 50).ParentCode = "31";
            addField(addPanel(cond, "grp_jucyu_no"), "受注No", "jucyu_no", 70);
            addField(addPanel(cond, "grp_nouki"), "納期(まで)", "nouki", 70);
            addField(addPanel(cond, "grp_prc_sts"), "状況", "prc_sts", 50);
            addField(addPanel(cond, null), "備考", "biko1", 150);
            panel = addPanel(cond, null);
            // Both radios share one panel, so only one is checked. getFieldString reads each as
            // "1" or "".
            panel.Controls.Add(new RadioButton { Name = "rdo_zan", Text = "残のみ", Checked = true, AutoSize = true });
            panel.Controls.Add(new RadioButton { Name = "rdo_all", Text = "全て", AutoSize = true });
            panel = addPanel(cond, null);
            panel.Controls.Add(new Label { Name = "lb_nytan", Text = "入力単価", AutoSize = true, Margin = new Padding(3, 6, 0, 0) });
            addField(panel, null, "tok_tan", 70);
            // Read-only because search writes the sum of the rows' kingaku here.
            addField(addPanel(cond, null), "合計金額", "kingaku", 90).ReadOnly = true;
            addPanel(cond, "grp_seisan-ju");
            // runCommand converts "true" for search's bool parameter, so an empty result shows the
            // no-rows message.
            addButton(cond, "btnF01", "F1 検索", "search,true");
            addButton(cond, "btnF03", "F3 Excel出力", "export");
            addButton(cond, "btnSF01", "S-F1 取込", "import");
            panel = addPanel(cond, "grp_report");
            addField(panel, "帳票", "han_name", 40);
            panel.Controls.Add(new CheckBox { Name = "preview_flg", Text = "プレビュー", AutoSize = true });
            addButton(panel, "btnF10", "F10 印刷", "report");
            addButton(addPanel(cond, "grp_print-mng"), "btnF11", "F11 印刷済解除", "clearPrint");

            // The trailing :c makes sel_flg a check box column.
            BaseGrid grid = addGrid(split.Panel2, "sel_flg:選択:40:c,den_no:発注No:60,row_no:行:40,sir_nm:仕入先:250,tok_nm:得意先:100,"
                + "hin_cd:品目コード:100,hin_nm:品名:250,jan_cd:JAN:110,tani:単位:50,tanka:単価:80,tankaf2:単価:80,hacyu_su:数量:60,"
                + "kingaku:金額:80,nonyu_ymd:希望納期:80,ans_nonyu_ymd:回答納期:80,hacyu_zan:発注残:60,prc_sts:状況:50,"
                + "print_ymd:印刷日:80,biko1:備考1:400,biko2:備考2:120,meisai_biko:明細備考:120");
            // Hidden columns are also left out of Excel export, which takes only visible columns.
            grid.Columns["tok_nm"].Visible = false;
            // Format f2 shows two decimals, e.g. 1200 displays as 1200.00.
            grid.settingColType("tankaf2", "f2");
            // search runs this command after each grid fill.
            grid.Tag = "dispatch,setting_list";
            new BASV0440Logic(this);
        }
    }
}
