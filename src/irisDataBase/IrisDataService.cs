/*
 * Loads every person's iris code through DatabaseLocal's shared connection, which must already be
 * open; errors are not caught here.
 */
using System.Collections.Generic;
using MySqlConnector;

namespace irisDataBase
{
    /// <summary>
    /// 本地数据库的虹膜数据
    /// </summary>
    public class IrisDataService
    {
        /// <summary>
        /// 所有人员的虹膜码：人员编号 -> 虹膜码
        /// </summary>
        public Dictionary<string, string> getAllIrisCodeLocal()
        {
            Dictionary<string, string> codes = new Dictionary<string, string>();
            MySqlCommand cmd = new MySqlCommand("SELECT person_id, iris_code FROM person", DatabaseLocal.mySqlConnect);
            using (MySqlDataReader reader = cmd.ExecuteReader())
            {
                // A NULL iris_code becomes an empty string; a repeated person_id keeps the last
                // row instead of throwing.
                while (reader.Read())
                    codes[reader.GetString(0)] = reader.IsDBNull(1) ? "" : reader.GetString(1);
            }
            return codes;
        }
    }
}
