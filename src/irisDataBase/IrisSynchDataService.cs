/*
 * Rewrites the local person and permission tables with one transaction per call on DatabaseLocal's
 * shared connection. A call can clear both tables, add people pushed as JSON, copy from the server
 * database, or apply one change message. runInTransaction turns any exception in a body into a
 * rollback, a log line and -1, so a call changes everything or nothing. execute reuses one
 * command, resetting its text and positional parameters each time.
 */
using System;
using System.Data;
using System.Reflection;
using irisHelper;
using MySqlConnector;
using Newtonsoft.Json.Linq;

namespace irisDataBase
{
    /// <summary>
    /// 本地数据库同步：成功返回0，失败返回-1
    /// </summary>
    public class IrisSynchDataService
    {
        /// <summary>
        /// REPLACE deletes a row whose key matches before inserting, so sending the same person
        /// again overwrites them when person_id is a key.
        /// </summary>
        private const string insertPerson = "REPLACE INTO person (person_id, name, iris_code) VALUES (@p0, @p1, @p2)";

        /// <summary>
        /// 清空本地人员表与权限表
        /// </summary>
        public int clearTableFromOffline()
        {
            return runInTransaction(cmd =>
            {
                execute(cmd, "DELETE FROM person");
                execute(cmd, "DELETE FROM permission");
            });
        }

        /// <summary>
        /// 写入离线采集端推送的人员(JSON数组)
        /// </summary>
        public int updateTableFromOffline(string data)
        {
            return runInTransaction(cmd =>
            {
                // Input that is not a JSON array, or any failing insert, rolls back the whole
                // batch. For example, [{"person_id":"p3","name":"x","iris_code":"C3"}] runs one
                // REPLACE with @p0=p3, @p1=x and @p2=C3.
                foreach (JToken p in JArray.Parse(data))
                    execute(cmd, insertPerson, (string)p["person_id"], (string)p["name"], (string)p["iris_code"]);
            });
        }

        /// <summary>
        /// 用服务器数据库的人员与权限替换本地的
        /// </summary>
        public int updateTable(ref string data)
        {
            int result = runInTransaction(cmd =>
            {
                DataTable persons = new DataTable();
                DataTable permissions = new DataTable();
                // Server rows are read before any local delete, so an unopened server connection
                // or a failed read leaves the local tables intact.
                persons.Load(new MySqlCommand("SELECT person_id, name, iris_code FROM person", DatabaseServer.mySqlConnect).ExecuteReader());
                permissions.Load(new MySqlCommand("SELECT person_id FROM permission", DatabaseServer.mySqlConnect).ExecuteReader());

                execute(cmd, "DELETE FROM person");
                execute(cmd, "DELETE FROM permission");
                foreach (DataRow r in persons.Rows)
                    execute(cmd, insertPerson, r[0], r[1], r[2]);
                foreach (DataRow r in permissions.Rows)
                    execute(cmd, "INSERT INTO permission (person_id) VALUES (@p0)", r[0]);
            });
            // data is set to "success" only on success and is left unchanged otherwise.
            if (result == 0)
                data = "success";
            return result;
        }

        /// <summary>
        /// 后台推送的一条变更：addPerson:人员JSON，deletePerson:/addPermission:/deletePermission:人员编号
        /// </summary>
        public int updateTableFromServer(string msg)
        {
            return runInTransaction(cmd =>
            {
                // The command is the text before the first colon. For example, "deletePerson: p2"
                // gives i = 12, payload "p2" and command deletePerson. Without a colon, i is -1,
                // Substring(0, -1) throws, and the call returns -1.
                int i = msg.IndexOf(':');
                string payload = msg.Substring(i + 1).Trim();
                if (payload == "")
                    throw new ArgumentException("数据为空");
                switch (msg.Substring(0, i))
                {
                    case "addPerson":
                        JObject p = JObject.Parse(payload);
                        execute(cmd, insertPerson, (string)p["person_id"], (string)p["name"], (string)p["iris_code"]);
                        break;
                    case "deletePerson":
                        execute(cmd, "DELETE FROM person WHERE person_id = @p0", payload);
                        break;
                    case "addPermission":
                        execute(cmd, "REPLACE INTO permission (person_id) VALUES (@p0)", payload);
                        break;
                    case "deletePermission":
                        execute(cmd, "DELETE FROM permission WHERE person_id = @p0", payload);
                        break;
                    default:
                        throw new ArgumentException("未知指令");
                }
            });
        }

        private int runInTransaction(Action<MySqlCommand> work)
        {
            // Stays null if BeginTransaction throws, for example on a closed connection, so there
            // is nothing to roll back.
            MySqlTransaction tran = null;
            try
            {
                tran = DatabaseLocal.mySqlConnect.BeginTransaction();
                work(new MySqlCommand("", DatabaseLocal.mySqlConnect, tran));
                tran.Commit();
                return 0;
            }
            catch (Exception ex)
            {
                if (tran != null)
                    tran.Rollback();
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "同步本地数据库失败：" + ex.Message);
                return -1;
            }
        }

        private static void execute(MySqlCommand cmd, string sql, params object[] values)
        {
            cmd.CommandText = sql;
            // Cleared so the previous statement's parameters don't carry over; values[0] binds to
            // @p0, values[1] to @p1 and so on.
            cmd.Parameters.Clear();
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            cmd.ExecuteNonQuery();
        }
    }
}
