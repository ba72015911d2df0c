/*
 * Screen logic shared by forms. It links to its BaseForm, reads and writes controls by name, runs
 * SQL sections from sql/<form class>.sql, and fills the grdList grid. Script parameters are the
 * global session overlaid by a local session. setInput fills the local session from every text
 * box, check box and radio button, so each script sees field values as @name. Virtual hooks cover
 * startup, search conditions, lookup and view forms. A search runs setInput, setSearchCond, the
 * load_grdList query, the grid fill, then the grid's Tag command.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace torrelio
{
    public class ViewListLogic
    {
        protected BaseForm thisForm;
        // ローカルセッション
        private Hashtable session = new Hashtable();

        public ViewListLogic(BaseForm _thisForm)
        {
            thisForm = _thisForm;
            // Back-link used by BaseForm.OnLoad and runCommand.
            thisForm.logic = this;
        }

        public void init()
        {
            initCustom();
        }

        /// <summary>
        /// Default startup runs a search without the no-rows message.
        /// </summary>
        protected virtual void initCustom()
        {
            search(false);
        }

        /// <summary>
        /// Null means a row picked in a modeless list opens nothing.
        /// </summary>
        protected virtual BaseForm getViewForm()
        {
            return null;
        }

        protected virtual string getKeyFieldId()
        {
            return "";
        }

        protected virtual void setSearchCond()
        {
        }

        protected virtual ISearchForm getSearchForm(string procId)
        {
            return null;
        }

        protected virtual bool isDirectSearch()
        {
            return false;
        }

        // F4
        public void searchField(String procId)
        {
            // The returned form is not used here.
            getSearchForm(procId);
        }

        // ---- セッション
        public void setSessionLocalString(String key, String value)
        {
            session[key] = value;
        }

        public String getSessionString(String key)
        {
            // Local values shadow global ones with the same key. Missing keys give "", and values
            // are not trimmed.
            return DbUtil.getDbStringNoTrim(session.ContainsKey(key) ? session[key] : GlobalInf.session[key]);
        }

        public void createSession()
        {
            setInput();
        }

        private Hashtable getSessionValues()
        {
            // A copy of the global table with local entries written over it, so a field named like
            // a global key hides the global value from scripts.
            Hashtable values = new Hashtable(GlobalInf.session);
            foreach (DictionaryEntry entry in session)
            {
                values[entry.Key] = entry.Value;
            }
            return values;
        }

        // ---- 項目
        public String getFieldString(String name)
        {
            Control control = thisForm.getControl(name);
            if (control is CheckBox)
            {
                // "1" or "" matches the test that setFieldString uses.
                return ((CheckBox)control).Checked ? "1" : "";
            }
            if (control is RadioButton)
            {
                return ((RadioButton)control).Checked ? "1" : "";
            }
            // Missing controls read as "", which checkNeedItems treats as blank.
            return control == null ? "" : control.Text;
        }

        public void setFieldString(String name, String value)
        {
            Control control = thisForm.getControl(name);
            if (control is CheckBox)
            {
                ((CheckBox)control).Checked = "1".Equals(value);
            }
            else if (control is RadioButton)
            {
                ((RadioButton)control).Checked = "1".Equals(value);
            }
            else if (control != null)
            {
                // Unknown names are ignored, so a script may return columns that no field shows.
                control.Text = value;
            }
        }

        public void setFieldVisible(String name, bool visible)
        {
            // Unlike setFieldString, this throws for an unknown name.
            thisForm.getControl(name).Visible = visible;
        }

        public void setGroupVisible(String name, bool visible)
        {
            // E.g. "eig" targets panel grp_eig.
            setFieldVisible("grp_" + name, visible);
        }

        public void focusField(String name)
        {
            thisForm.getControl(name).Focus();
        }

        public bool checkNeedItems(String[] items)
        {
            foreach (String item in items)
            {
                // Stops at the first blank item: shows HMSVCOMN_02, focuses that item and returns
                // false.
                if ("".Equals(getFieldString(item)))
                {
                    MessageUtil.showMessage("HMSVCOMN_02");
                    focusField(item);
                    return false;
                }
            }
            return true;
        }

        public void setInput()
        {
            setInput(thisForm);
        }

        private void setInput(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                // Labels, buttons and grids are skipped. Check boxes and radios are stored as "1"
                // or "".
                if (control is BaseTextBox || control is CheckBox || control is RadioButton)
                {
                    setSessionLocalString(control.Name, getFieldString(control.Name));
                }
                // Recurses into every child, so fields inside panels and split panels are found.
                setInput(control);
            }
        }

        // ---- 一覧
        public void prepareSearch()
        {
            setSearchCond();
        }

        public void search(bool message)
        {
            // Fields are copied first so that setSearchCond and the script see the current values.
            setInput();
            prepareSearch();
            ArrayList rows = selectScriptList("load_grdList");
            BaseGrid grid = (BaseGrid)thisForm.getControl("grdList");
            // Old rows are cleared; with no result rows the total becomes 0.
            grid.Rows.Clear();
            Decimal total = 0;
            foreach (Hashtable row in rows)
            {
                DataGridViewRow dr = grid.Rows[grid.Rows.Add()];
                foreach (DataGridViewColumn col in grid.Columns)
                {
                    // A column with no same-named result column gets null.
                    dr.Cells[col.Index].Value = row[col.Name];
                }
                Decimal kingaku;
                // A missing or unparsable kingaku counts as 0, e.g. 100, "" and 250.5 sum to
                // 350.5.
                Decimal.TryParse(DbUtil.getDbString(row["kingaku"]), out kingaku);
                total += kingaku;
            }
            // Ignored when the form has no kingaku field.
            setFieldString("kingaku", total.ToString());
            if (message && rows.Count < 1)
            {
                MessageUtil.showMessage("HMSVCOMN_05");
            }
            // Runs after every fill, including the one from init.
            if (grid.Tag != null)
            {
                thisForm.runCommand((String)grid.Tag);
            }
        }

        public void searchNoCheck()
        {
            search(false);
        }

        public void setListColVisible(String gridName, String[] cols, bool visible, bool option)
        {
            foreach (String col in cols)
            {
                ((BaseGrid)thisForm.getControl(gridName)).Columns[col].Visible = visible;
            }
        }

        public void setListColVisible(String gridName, String[] cols, bool visible, bool option, bool readOnly)
        {
            setListColVisible(gridName, cols, visible, option);
            foreach (String col in cols)
            {
                ((BaseGrid)thisForm.getControl(gridName)).Columns[col].ReadOnly = readOnly;
            }
        }

        public ArrayList getListFieldCheckedValues(String gridName, String[] fields)
        {
            BaseGrid grid = (BaseGrid)thisForm.getControl(gridName);
            // Commits a pending edit, so a box ticked just now counts.
            grid.EndEdit();
            ArrayList checkedRows = new ArrayList();
            foreach (DataGridViewRow dr in grid.Rows)
            {
                // Only a boolean true in the CheckboxId column counts; null or false cells are
                // skipped.
                if (true.Equals(dr.Cells[grid.CheckboxId].Value))
                {
                    Hashtable row = new Hashtable();
                    foreach (String field in fields)
                    {
                        row[field] = dr.Cells[field].Value;
                    }
                    checkedRows.Add(row);
                }
            }
            return checkedRows;
        }

        /// <summary>
        /// 検索画面を項目paramsの値で開き、選ばれた行のcodeFieldとparamsを同名の項目へ
        /// </summary>
        public void searchWithParams(BaseSearchForm form, String[] fields, String codeField)
        {
            // These values fill the search form's same-named fields in its OnLoad.
            form.initValues = new Hashtable();
            foreach (String field in fields)
            {
                form.initValues[field] = getFieldString(field);
            }
            if (form.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // A column missing from the picked row sets the field to "".
            setFieldString(codeField, DbUtil.getDbString(form.selectedRow[codeField]));
            foreach (String field in fields)
            {
                setFieldString(field, DbUtil.getDbString(form.selectedRow[field]));
            }
            // Reruns this form's search after a pick when the hook returns true.
            if (isDirectSearch())
            {
                search(false);
            }
        }

        // 照会画面をキー項目の値で開く
        public void showViewForm(int rowIndex)
        {
            BaseForm form = getViewForm();
            if (form != null)
            {
                // The clicked row's key column value becomes the view form's initValues, which
                // fills its same-named field on load.
                form.initValues = new Hashtable { { getKeyFieldId(), ((BaseGrid)thisForm.getControl("grdList")).readCellString(rowIndex, getKeyFieldId()) } };
                form.Show();
            }
        }

        // ---- スクリプト（sql/画面名.sql）
        public ArrayList selectScriptList(String id)
        {
            // The script file is named after the form's class, e.g. BASV0220 reads
            // sql/BASV0220.sql.
            return DbUtil.select(DbUtil.getScript(thisForm.GetType().Name, id), getSessionValues());
        }

        public void selectScript(String id)
        {
            ArrayList rows = selectScriptList(id);
            if (rows.Count > 0)
            {
                // Only the first row is kept; each of its columns becomes an untrimmed local
                // session value.
                foreach (DictionaryEntry entry in (Hashtable)rows[0])
                {
                    setSessionLocalString((String)entry.Key, DbUtil.getDbStringNoTrim(entry.Value));
                }
            }
        }

        public void updateScript(String id)
        {
            DbUtil.execute(DbUtil.getScript(thisForm.GetType().Name, id), getSessionValues());
        }

        public void updateScriptCommit(String id)
        {
            // Runs the section inside its own transaction on the shared connection.
            beginTran();
            updateScript(id);
            commitTran();
        }

        public void beginTran()
        {
            DbUtil.beginTran();
        }

        public void commitTran()
        {
            DbUtil.commitTran();
        }

        public void rollbackTran()
        {
            DbUtil.rollbackTran();
        }

        // ---- 補助
        public String sqlString(String value)
        {
            return value ?? "";
        }

        public String sqlNullValue(String value)
        {
            // Null or "" becomes null, which createCommand binds as SQL NULL.
            return String.IsNullOrEmpty(value) ? null : value;
        }

        public String getNullString(Object value)
        {
            return DbUtil.getDbStringNoTrim(value);
        }

        public String getNowDate()
        {
            // Eight digits: year, month, day.
            return DateTime.Now.ToString("yyyyMMdd");
        }

        public void cursorWait(Form form)
        {
            form.Cursor = Cursors.WaitCursor;
        }

        public void cursorNormal(Form form)
        {
            form.Cursor = Cursors.Default;
        }
    }
}
