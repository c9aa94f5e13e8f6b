/*
 * Keeps one shared MySqlConnection to the local database in a static field that the data services
 * read each time. Open, which DatabaseServer also uses, returns 0 on success and -1 after logging
 * the failure.
 */
using System;
using System.Data;
using System.Reflection;
using irisHelper;
using irisRefactor.FrmService;
using MySqlConnector;

namespace irisDataBase
{
    /// <summary>
    /// 本地数据库连接
    /// </summary>
    public static class DatabaseLocal
    {
        public static MySqlConnection mySqlConnect = new MySqlConnection();

        public static int OpenDB(DbConfig config)
        {
            return Open(ref mySqlConnect, config);
        }

        public static void CloseDB()
        {
            mySqlConnect.Close();
        }

        /// <summary>
        /// 打开连接，成功返回0，失败返回-1
        /// </summary>
        internal static int Open(ref MySqlConnection conn, DbConfig config)
        {
            try
            {
                // An open connection is kept as it is, so a changed config takes effect only after
                // CloseDB. Otherwise a new connection replaces the field before opening, and it
                // stays there even if Open fails.
                if (conn.State == ConnectionState.Open)
                    return 0;
                conn = new MySqlConnection(config.ConnectionString);
                conn.Open();
                return 0;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "打开数据库失败：" + ex.Message);
                return -1;
            }
        }
    }
}
