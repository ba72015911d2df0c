/*
 * Startup: stores the configured login user and that user's office code in the global session,
 * then runs the order backlog list as the main window.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace torrelio
{
    public class Program
    {
        [STAThread]
        public static void Main()
        {
            login();
            Application.Run(new BASV0440());
        }

        /// <summary>
        /// App.configのログインユーザーとその営業所をグローバルセッションへ
        /// </summary>
        public static void login()
        {
            GlobalInf.session["login_user_cd"] = ConfigUtil.getAppConfig("loginUser");
            ArrayList users = DbUtil.select("select eig_cd from m_user where user_cd = @login_user_cd", GlobalInf.session);
            // The user must exist in m_user, or indexing row 0 throws. The first row's eig_cd is
            // used.
            GlobalInf.session["login_eig_cd"] = DbUtil.getDbString(((Hashtable)users[0])["eig_cd"]);
        }
    }
}
