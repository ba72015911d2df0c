/*
 * Text field that can suggest codes from m_code and opens a search on F4. Turning
 * ParentConnectMode on loads the codes of kbn ParentCode into the auto-complete list. F4 passes
 * the field's name to the form's logic.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace torrelio
{
    public class BaseTextBox : TextBox
    {
        // パラメータ連動: コードマスタの区分
        public String ParentCode;

        /// <summary>
        /// パラメータ連動: ParentCode区分のコードを入力候補とする
        /// </summary>
        public bool ParentConnectMode
        {
            get
            {
                return AutoCompleteMode != AutoCompleteMode.None;
            }
            set
            {
                // Resets first, so false or a null ParentCode leaves suggestions off and the
                // getter reports false.
                AutoCompleteMode = AutoCompleteMode.None;
                AutoCompleteCustomSource.Clear();
                if (value && ParentCode != null)
                {
                    // Queries again each time it is set to true, so the list follows the current
                    // table.
                    foreach (Hashtable row in DbUtil.select("select cd from m_code where kbn = @kbn order by cd", new Hashtable { { "kbn", ParentCode } }))
                    {
                        AutoCompleteCustomSource.Add(DbUtil.getDbString(row["cd"]));
                    }
                    AutoCompleteSource = AutoCompleteSource.CustomSource;
                    AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                }
            }
        }

        // F4: 検索画面
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.F4)
            {
                ((BaseForm)FindForm()).logic.searchField(Name);
            }
        }
    }
}
