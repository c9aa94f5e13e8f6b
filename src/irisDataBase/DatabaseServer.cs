/*
 * Same as DatabaseLocal but for the server database: its own static connection is opened through
 * DatabaseLocal.Open, so failures are logged under DatabaseLocal's type.
 */
using irisRefactor.FrmService;
using MySqlConnector;

namespace irisDataBase
{
    /// <summary>
    /// 服务器数据库连接
    /// </summary>
    public static class DatabaseServer
    {
        public static MySqlConnection mySqlConnect = new MySqlConnection();

        public static int OpenDB(DbConfig config)
        {
            return DatabaseLocal.Open(ref mySqlConnect, config);
        }

        public static void CloseDB()
        {
            mySqlConnect.Close();
        }
    }
}
