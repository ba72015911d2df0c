/*
 * Base window for the screens. It builds named controls, hands commands and startup to the
 * ViewListLogic held in logic, and maps function keys to buttons. A button stores "method,arg..."
 * in Tag, and a click runs that method on logic by reflection. A double-click or Enter in the grid
 * calls pickRow, which subclasses override. On load, initValues are copied into same-named fields
 * before logic.init, so the first search sees them. Controls are looked up by name anywhere in the
 * tree, and the first match wins when names repeat.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;

namespace torrelio
{
    public class BaseForm : Form
    {
        // 画面を開くときの値（同名の項目へ）
        public Hashtable initValues;
        /// <summary>
        /// Set by the ViewListLogic constructor. OnLoad and runCommand dereference it, so a form
        /// needs its logic before it loads.
        /// </summary>
        public ViewListLogic logic;

        public BaseForm()
        {
            StartPosition = FormStartPosition.CenterScreen;
        }

        public Control getControl(String name)
        {
            // Searches all nested children and returns the first match, or null when there is
            // none.
            Control[] found = Controls.Find(name, true);
            return found.Length > 0 ? found[0] : null;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Values go through getDbString, so null and DBNull become "" and text is trimmed.
            if (initValues != null)
            {
                foreach (DictionaryEntry entry in initValues)
                {
                    logic.setFieldString((String)entry.Key, DbUtil.getDbString(entry.Value));
                }
            }
            logic.init();
        }

        /// <summary>
        /// コマンド「method[,arg...]」: string[]を取るメソッドには分割した配列を、ほかは引数を型変換して渡す。
        /// 処理の例外はメッセージで伝えて画面を続ける
        /// </summary>
        public void runCommand(String command)
        {
            // Parameter i takes token i+1, e.g. "search,true" calls search(true). A String[]
            // parameter receives the whole split array, command name included.
            String[] paramAry = command.Split(',');
            // GetMethod matches public methods by name alone, so an overloaded name such as
            // setListColVisible throws AmbiguousMatchException.
            MethodInfo method = logic.GetType().GetMethod(paramAry[0]);
            ParameterInfo[] parameters = method.GetParameters();
            Object[] args = new Object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                args[i] = parameters[i].ParameterType == typeof(String[]) ? paramAry : Convert.ChangeType(paramAry[i + 1], parameters[i].ParameterType);
            }
            // Only exceptions thrown inside the invoked method are caught. They are shown under
            // the window title and the form stays open.
            try
            {
                method.Invoke(logic, args);
            }
            catch (TargetInvocationException e)
            {
                MessageBox.Show(e.InnerException.Message, Text);
            }
        }

        // Fnn / Shift+Fnn は btnFnn / btnSFnn を押す
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // E.g. Shift+F3 looks for btnSF03 and plain F10 for btnF10. The two-digit number is
            // the key's offset from F1 plus one.
            Keys key = keyData & Keys.KeyCode;
            if (key >= Keys.F1 && key <= Keys.F12)
            {
                Button button = getControl(((keyData & Keys.Shift) != 0 ? "btnSF" : "btnF") + (key - Keys.F1 + 1).ToString("00")) as Button;
                // For a missing, hidden or disabled button, the key falls through to default
                // handling.
                if (button != null && button.Visible && button.Enabled)
                {
                    button.PerformClick();
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Receives a non-negative grid row index. Does nothing by default.
        /// </summary>
        protected virtual void pickRow(int rowIndex)
        {
        }

        protected FlowLayoutPanel addPanel(Control parent, String name)
        {
            // Without wrapping, each panel stays on one line; the parent flow panel wraps whole
            // panels.
            FlowLayoutPanel panel = new FlowLayoutPanel { Name = name ?? "", AutoSize = true, WrapContents = false };
            parent.Controls.Add(panel);
            return panel;
        }

        protected BaseTextBox addField(Control parent, String label, String name, int width)
        {
            if (label != null)
            {
                // A null label adds only the box, as used for name fields beside a code.
                parent.Controls.Add(new Label { Text = label, AutoSize = true, Margin = new Padding(3, 6, 0, 0) });
            }
            BaseTextBox field = new BaseTextBox { Name = name, Width = width };
            parent.Controls.Add(field);
            return field;
        }

        protected Button addButton(Control parent, String name, String text, String command)
        {
            Button button = new Button { Name = name, Text = text, Tag = command, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            // Tag is read at click time, so changing Tag later changes the command.
            button.Click += (s, e) => runCommand((String)button.Tag);
            parent.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// 一覧 grdList。列は「名前:見出し:幅[:c]」のカンマ区切り（c はチェックボックス）
        /// </summary>
        protected BaseGrid addGrid(Control parent, String columns)
        {
            BaseGrid grid = new BaseGrid { Name = "grdList", Dock = DockStyle.Fill, AllowUserToAddRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
            foreach (String spec in columns.Split(','))
            {
                String[] parts = spec.Split(':');
                // Any fourth part makes a check box column, whatever its text.
                DataGridViewColumn col = parts.Length > 3 ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
                col.Name = parts[0];
                col.HeaderText = parts[1];
                // Width must parse as an integer, or building the form throws.
                col.Width = Int32.Parse(parts[2]);
                col.ReadOnly = true;
                grid.Columns.Add(col);
            }
            grid.ReadOnly = true;
            grid.CellDoubleClick += (s, e) =>
            {
                // Header clicks give row index -1 and are ignored.
                if (e.RowIndex >= 0)
                {
                    pickRow(e.RowIndex);
                }
            };
            grid.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter && grid.CurrentRow != null)
                {
                    // Handled keeps the grid from moving to the next row before the pick.
                    e.Handled = true;
                    pickRow(grid.CurrentRow.Index);
                }
            };
            parent.Controls.Add(grid);
            return grid;
        }
    }
}
