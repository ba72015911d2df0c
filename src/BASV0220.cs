/*
 * Read-only order inquiry window: a strip of header text fields above a detail grid. The
 * constructor lays out the grid and header and attaches a ViewListLogic. On load, the base class
 * first copies initValues into fields and runs the initial grid search. The first row of the
 * load_header script then fills the header fields.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace torrelio
{
    /// <summary>
    /// 発注照会（den_noの発注の見出しと明細、読み取り専用）
    /// </summary>
    public class BASV0220 : BaseForm
    {
        public BASV0220()
        {
            Text = "発注照会";
            ClientSize = new Size(900, 400);
            addGrid(this, "row_no:行:40,hin_cd:品目コード:90,hin_nm:品名:200,hacyu_su:数量:60,tanka:単価:80,kingaku:金額:80,"
                + "nonyu_ymd:希望納期:80,hacyu_zan:発注残:60,biko1:備考1:150");
            FlowLayoutPanel head = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 64 };
            Controls.Add(head);
            addField(head, "発注No", "den_no", 60);
            addField(head, "発注日", "syori_ymd", 70);
            addField(head, "仕入先", "sir_cd", 60);
            addField(head, null, "sir_nm", 150);
            addField(head, "税抜", "zeinuki_gaku", 70);
            addField(head, "税", "zei_gaku", 60);
            addField(head, "税込", "zeikomi_gaku", 70);
            // Only text boxes are locked; labels need nothing.
            foreach (Control control in head.Controls)
            {
                if (control is TextBox)
                {
                    ((TextBox)control).ReadOnly = true;
                }
            }
            // The logic sets itself as this form's logic, which OnLoad depends on.
            new ViewListLogic(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Indexes row 0 directly, so load_header must return a row. Each column lands in the
            // field of the same name, and columns with no field are ignored by setFieldString.
            foreach (DictionaryEntry entry in (Hashtable)logic.selectScriptList("load_header")[0])
            {
                logic.setFieldString((String)entry.Key, DbUtil.getDbString(entry.Value));
            }
        }
    }
}
