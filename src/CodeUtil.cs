/*
 * Reads m_code rows by kbn and cd. getValue returns "" when no row matches, so a missing row and
 * an empty value look the same. getName reads the han_name column.
 */
using System;
using System.Collections;

namespace torrelio
{
    public class CodeUtil
    {
        public static Hashtable getObject(String kbn, String cd)
        {
            ArrayList rows = DbUtil.select("select * from m_code where kbn = @kbn and cd = @cd", new Hashtable { { "kbn", kbn }, { "cd", cd } });
            // When several rows match, only the first is returned.
            return rows.Count > 0 ? (Hashtable)rows[0] : null;
        }

        public static String getValue(String kbn, String cd, String column)
        {
            Hashtable row = getObject(kbn, cd);
            return row == null ? "" : DbUtil.getDbString(row[column]);
        }

        public static String getName(String kbn, String cd)
        {
            return getValue(kbn, cd, "han_name");
        }
    }
}
