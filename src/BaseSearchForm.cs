/*
 * Base for search forms that work either as a lookup dialog or as a plain list. buildLookup lays
 * out a name condition above a code and name grid. Opened modally, picking a row copies its cells
 * into selectedRow and closes with OK, which searchWithParams reads. Shown modeless, a pick opens
 * the view form instead.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace torrelio
{
    public class BaseSearchForm : BaseForm, ISearchForm
    {
        // 検索画面として開いたとき、選ばれた行
        public Hashtable selectedRow;

        /// <summary>
        /// 検索画面（名前の条件と、コードと名前の一覧）
        /// </summary>
        protected void buildLookup(String title, String codeField, String nameField)
        {
            Text = title;
            ClientSize = new System.Drawing.Size(420, 400);
            addGrid(this, codeField + ":コード:100," + nameField + ":名称:300");
            FlowLayoutPanel cond = addPanel(this, null);
            cond.Dock = DockStyle.Top;
            addField(cond, "名称", nameField, 200);
            addButton(cond, "btnF01", "検索", "search,true");
            new ViewListLogic(this);
        }

        protected override void pickRow(int rowIndex)
        {
            // Modeless use hands off to showViewForm, which opens nothing unless the logic
            // supplies a view form.
            if (!Modal)
            {
                logic.showViewForm(rowIndex);
                return;
            }
            selectedRow = new Hashtable();
            foreach (DataGridViewCell cell in ((BaseGrid)getControl("grdList")).Rows[rowIndex].Cells)
            {
                // Keys are column names and values are the raw cell objects, which may be null.
                selectedRow[cell.OwningColumn.Name] = cell.Value;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
