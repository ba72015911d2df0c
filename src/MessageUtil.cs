/*
 * Shows a message box defined by an m_message row. The text may hold {0}-style placeholders filled
 * from args, the caption is the id, and the buttons are parsed from the buttons column by enum
 * name.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace torrelio
{
    public class MessageUtil
    {
        public static DialogResult showMessage(String id)
        {
            return showMessage(id, new String[0]);
        }

        public static DialogResult showMessage(String id, String[] args)
        {
            // Indexes row 0, so the id must exist in m_message.
            Hashtable row = (Hashtable)DbUtil.select("select * from m_message where msg_id = @msg_id", new Hashtable { { "msg_id", id } })[0];
            MessageBoxButtons buttons = (MessageBoxButtons)Enum.Parse(typeof(MessageBoxButtons), DbUtil.getDbString(row["buttons"]));
            return MessageBox.Show(String.Format(DbUtil.getDbString(row["msg_text"]), args), id, buttons);
        }
    }
}
