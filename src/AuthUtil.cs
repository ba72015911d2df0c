/*
 * Tells whether the logged-in user has a row in m_auth for a given auth_id.
 */
using System;
using System.Collections;

namespace torrelio
{
    public class AuthUtil
    {
        public static bool checkAuth(String id)
        {
            // Works on a copy, so auth_id never lands in the shared global session.
            Hashtable values = new Hashtable(GlobalInf.session);
            values["auth_id"] = id;
            return DbUtil.select("select 1 from m_auth where user_cd = @login_user_cd and auth_id = @auth_id", values).Count > 0;
        }
    }
}
