/*
 * Holds the process-wide session table and turns color names into Color values.
 */
using System;
using System.Collections;
using System.Drawing;

namespace torrelio
{
    public class GlobalInf
    {
        // グローバルセッション（ログインユーザー、営業所）
        public static Hashtable session = new Hashtable();

        public static Color getSystemColor(String name)
        {
            return Color.FromName(name);
        }
    }
}
