/*
 * DataGridView with helpers for the list logic and Excel export: visible column names, cell values
 * as trimmed strings, display formats and cell colors.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace torrelio
{
    public class BaseGrid : DataGridView
    {
        // 選択チェックボックスの列名
        public String CheckboxId;

        // "f2": 小数2桁
        public void settingColType(String field, String typeChar)
        {
            // Any .NET format string works here. It changes only the display, not the stored
            // Value.
            Columns[field].DefaultCellStyle.Format = typeChar;
        }

        public ArrayList getShowFields()
        {
            ArrayList fields = new ArrayList();
            // Names come in column collection order, which export uses as the sheet's column
            // order.
            foreach (DataGridViewColumn col in Columns)
            {
                if (col.Visible)
                {
                    fields.Add(col.Name);
                }
            }
            return fields;
        }

        public String getCellString(Object value)
        {
            return DbUtil.getDbString(value);
        }

        public String readCellString(int rowIndex, String colName)
        {
            // Null and DBNull read as "".
            return getCellString(Rows[rowIndex].Cells[colName].Value);
        }

        public void setBackColor(DataGridViewRow row, String colName, Color color)
        {
            row.Cells[colName].Style.BackColor = color;
        }
    }
}
