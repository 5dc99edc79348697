/*
 * Gives the program a small SQLite data layer over one database file, which can be encrypted with
 * a key. Every public method opens its own connection from the lazily built
 * CurrentConnectionString, which creates the file and its folder on first use. Each method then
 * applies the stored key through SetConnectionPwd, runs its SQL and closes the connection before
 * returning. Parameterised calls turn a name-to-value dictionary into SQLite parameters with
 * PrepareParameter and bind them with PrepareCommand. A SQLiteException is logged and turned into
 * a fallback result (an empty DataSet, 0, null or -1) instead of being thrown, while the batch
 * methods commit all statements or roll all of them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Data.Common;
using Bravevia.Laser.CommonControls;

namespace TechnicLibraryManager
{
    public class SQLiteDBAccess
    {
        private string sqlitePath = string.Empty;
        private string moduleName = "TechnicLibraryPage.SQLiteDBAccess";
        /// <summary>
        /// Key applied to each new connection; an empty value means connections open without one.
        /// </summary>
        private string password = string.Empty;
        /// <summary>
        /// Cache for CurrentConnectionString, filled on first use and kept for the life of the
        /// instance.
        /// </summary>
        private string currentConnectionString = string.Empty;
        public SQLiteDBAccess(string sqlitePath)
        {
            this.sqlitePath = sqlitePath;
        }

        public SQLiteDBAccess(string sqlitePath, string password)
        {
            this.sqlitePath = sqlitePath;
            this.password = password;
        }

        /// <summary>
        /// 为数据库设置密码
        /// </summary>
        internal void SetPassword(string password)
        {
            // An empty new key is ignored, so this method cannot strip the encryption, and the
            // stored key stays unchanged.
            if (password == string.Empty)
            {
                return;
            }
            // The file is opened with the current key and re-keyed; later opens use the new key.
            using (SQLiteConnection connection = new SQLiteConnection(CurrentConnectionString))
            {
                SetConnectionPwd(connection, this.password);
                connection.Open();
                connection.ChangePassword(password);
            }
            // Stored only after ChangePassword succeeds, so if rekeying throws, the kept key still
            // matches the file.
            this.password = password;
        }

        #region Private
        /// <summary>
        /// Builds "Data Source=&lt;path&gt;" once, creating the folder and an empty file if they
        /// are missing and swapping the path for its absolute form. For example, "data\lib.db" with
        /// current directory C:\app becomes "Data Source=C:\app\data\lib.db".
        /// </summary>
        private string CurrentConnectionString
        {
            get
            {
                if (!string.IsNullOrEmpty(currentConnectionString))
                {
                    return currentConnectionString;
                }
                currentConnectionString = string.Format("Data Source={0}", sqlitePath);
                string[] splitString = currentConnectionString.Split('=');
                // A path containing '=' splits into more than two parts and throws here, e.g.
                // "a=b.db".
                if (splitString.Length != 2)
                {
                    throw new Exception("SQLite Data Base Connect Failure.");
                }
                // Text after the first ';' is left in the string as it is; only the part before it
                // is treated as the file path.
                string[] dataSourceParts = splitString[1].Split(';');
                FileInfo fInfo = new FileInfo(dataSourceParts[0]);
                if (fInfo.Directory != null && (!fInfo.Directory.Exists))
                {
                    fInfo.Directory.Create();
                }
                // SQLite treats a zero-length file as a new, empty database, so an empty file is
                // enough here.
                if (!fInfo.Exists)
                {
                    FileStream fStream = fInfo.Create();
                    fStream.Close();
                    fStream.Dispose();
                }
                // Replace swaps the given path for the absolute one resolved against the current
                // directory at this first call; because the string is cached, later changes of
                // that directory don't move the database.
                string replaceStr = splitString[1].Replace(dataSourceParts[0], fInfo.FullName);
                currentConnectionString = splitString[0] + "=" + replaceStr;
                return currentConnectionString;
            }
        }

        /// <summary>
        /// 当SQLiteConnection对象在Open状态下，为其设置密码
        /// </summary>
        /// <param name="connection">连接对象</param>
        /// <param name="pwd">密码</param>
        private void SetConnectionPwd(SQLiteConnection connection, string pwd)
        {
            // Called on each new connection before Open, so the key is in place when SQLite first
            // reads the file; an empty or null key leaves the connection without one.
            if (!string.IsNullOrEmpty(pwd))
            {
                connection.SetPassword(pwd);
            }
        }

        #endregion Private

        #region Query

        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="sql">查询语句</param>
        public DataSet Query(string sql)
        {
            // Opening happens inside the try, so a SQLiteException from opening or from the
            // statement is logged, and the caller gets whatever the DataSet holds.
            using (SQLiteConnection conn = new SQLiteConnection(CurrentConnectionString))
            {
                SetConnectionPwd(conn, password);
                DataSet ds = new DataSet();
                try
                {
                    conn.Open();
                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql, conn))
                    {
                        // Results land in a table named "ds"; callers reach them through that name
                        // or through index 0.
                        adapter.Fill(ds, "ds");
                    }
                }
                catch (SQLiteException exception)
                {
                    Log.Error(exception.Message, moduleName);
                    Log.Inner(exception.StackTrace, moduleName);
                }
                finally
                {
                    conn.Close();
                    conn.Dispose();
                }
                // After a logged error this DataSet may hold no table at all, so reading Tables[0]
                // without a check can throw.
                return ds;
            }
        }

        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="sql">查询语句，带参数</param>
        public DataSet Query(string sql, Dictionary<string, object> cmds)
        {
            // cmds must not be null, since PrepareParameter enumerates it; an empty dictionary
            // runs the SQL without parameters. PrepareCommand opens the connection before the try,
            // so a failure to open propagates instead of being logged.
            using (SQLiteConnection connection = new SQLiteConnection(CurrentConnectionString))
            {
                SetConnectionPwd(connection, password);
                SQLiteCommand command = new SQLiteCommand();
                PrepareCommand(command, connection, null, sql, PrepareParameter(cmds));
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                {
                    DataSet ds = new DataSet();
                    try
                    {
                        adapter.Fill(ds, "ds");
                        command.Parameters.Clear();
                    }
                    catch (SQLiteException exception)
                    {
                        Log.Error(exception.Message, moduleName);
                        Log.Inner(exception.StackTrace, moduleName);
                    }
                    finally
                    {
                        command.Dispose();
                        connection.Close();
                        connection.Dispose();
                    }
                    return ds;
                }
            }
        }

        #endregion Query

        #region Add Update Delete

        /// <summary>
        /// 增删改
        /// </summary>
        public int ExecuteSql(string sql)
        {
            // Returns the count reported by ExecuteNonQuery, which for INSERT, UPDATE and DELETE
            // is the number of changed rows.
            using (SQLiteConnection connection = new SQLiteConnection(CurrentConnectionString))
            {
                SetConnectionPwd(connection, password);
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    try
                    {
                        connection.Open();
                        int rows = command.ExecuteNonQuery();
                        command.Parameters.Clear();
                        return rows;
                    }
                    catch (SQLiteException exception)
                    {
                        Log.Error(exception.Message, moduleName);
                        Log.Inner(exception.StackTrace, moduleName);
                    }
                    finally
                    {
                        command.Dispose();
                        connection.Close();
                        connection.Dispose();
                    }
                }
            }
            // Reached only after a logged SQLiteException, so a failure and a statement that
            // touched no rows both yield 0.
            return 0;
        }

        /// <summary>
        /// 语句和参数一起增删改
        /// </summary>
        public int ExecuteSql(string sql, Dictionary<string, object> cmds)
        {
            // Works like ExecuteSql(string) but binds cmds first; cmds must be non-null. Here
            // PrepareCommand opens the connection inside the try, so a SQLiteException while
            // opening is logged too.
            using (SQLiteConnection connection = new SQLiteConnection(CurrentConnectionString))
            {
                SetConnectionPwd(connection, password);
                using (SQLiteCommand command = new SQLiteCommand())
                {
                    try
                    {
                        PrepareCommand(command, connection, null, sql, PrepareParameter(cmds));
                        int rows = command.ExecuteNonQuery();
                        command.Parameters.Clear();
                        return rows;
                    }
                    catch (SQLiteException exception)
                    {
                        Log.Error(exception.Message, moduleName);
                        Log.Inner(exception.StackTrace, moduleName);
                    }
                    finally
                    {
                        command.Dispose();
                        connection.Close();
                        connection.Dispose();
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// 执行多条SQL
        /// </summary>
        public int ExecuteSqlTran(List<string> sqlList)
        {
            // Runs the statements in order inside one transaction on one connection and returns
            // the sum of their affected-row counts; the connection is opened before the try, so a
            // failure to open throws to the caller.
            using (SQLiteConnection connection = new SQLiteConnection(CurrentConnectionString))
            {
                SetConnectionPwd(connection, password);
                connection.Open();
                SQLiteCommand command = new SQLiteCommand { Connection = connection };
                SQLiteTransaction transaction = connection.BeginTransaction();
                command.Transaction = transaction;
                try
                {
                    int count = 0;
                    // Entries whose trimmed text is shorter than two characters are skipped: for
                    // ["", ";", "DELETE FROM t"] only the DELETE runs.
                    foreach (string strsql in sqlList.Where(strsql => strsql.Trim().Length > 1))
                    {
                        command.CommandText = strsql;
                        count += command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                    return count;
                }
                catch (SQLiteException exception)
                {
                    Log.Error(exception.Message, moduleName);
                    Log.Inner(exception.StackTrace, moduleName);
                    // Rolling back undoes every statement that already ran in this batch, leaving
                    // the database as it was before the call.
                    transaction.Rollback();
                    // -1 separates a failed batch from one that ran and changed nothing, which
                    // returns 0.
                    return (-1);
                }
                finally
                {
                    command.Dispose();
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// 执行多条SQL
        /// </summary>
        public int ExecuteSqlTran(List<QueryWithParams> listCommand)
        {
            // Runs the same all-or-nothing batch as the string overload, but each item carries its
            // own parameters, which must be non-null, and each statement is bound to the
            // transaction through PrepareCommand. No entries are skipped here.
            SQLiteCommand cmd = null;
            int resultCount = 0;
            SQLiteConnection connection = new SQLiteConnection(CurrentConnectionString);
            SetConnectionPwd(connection, password);
            SQLiteTransaction transaction = null;
            try
            {
                connection.Open();
                transaction = connection.BeginTransaction();
                // Each item gets a fresh command, disposed once it has run; finally disposes the
                // one that was running when a statement failed.
                foreach (QueryWithParams item in listCommand)
                {
                    cmd = new SQLiteCommand();
                    IEnumerable<SQLiteParameter> parameters =
                        PrepareParameter(item.Parameters);
                    PrepareCommand(cmd, connection, transaction, item.CommandText, parameters);
                    resultCount += cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    cmd.Dispose();
                }
                transaction.Commit();
                return resultCount;
            }
            catch (SQLiteException exception)
            {
                Log.Error(exception.Message, moduleName);
                Log.Inner(exception.StackTrace, moduleName);
                // transaction is still null when Open or BeginTransaction failed, so there is
                // nothing to roll back.
                if (null != transaction)
                {
                    transaction.Rollback();
                }
                return (-1);
            }
            finally
            {
                if (null != cmd)
                {
                    cmd.Dispose();
                }
                connection.Close();
                connection.Dispose();
            }
        }

        /// <summary>
        /// 执行多条SQL
        /// </summary>
        public int ExecuteSqlTranWithAttach(string attachSql, List<QueryWithParams> listCommand)
        {
            // Runs attachSql on the connection first, then the batch in one transaction, so batch
            // statements can reach the attached database under its alias; the attachment ends when
            // the connection closes in finally.
            SQLiteCommand cmd = null;
            int resultCount = 0;
            SQLiteConnection connection = new SQLiteConnection(CurrentConnectionString);
            SetConnectionPwd(connection, password);
            SQLiteTransaction transaction = null;
            using (SQLiteCommand attachCmd = new SQLiteCommand(attachSql, connection))
            {
                try
                {
                    connection.Open();
                    // This runs before BeginTransaction because SQLite refuses ATTACH inside an
                    // open transaction; if it fails, transaction stays null and -1 comes back with
                    // nothing to undo.
                    attachCmd.ExecuteNonQuery();
                    transaction = connection.BeginTransaction();
                    foreach (QueryWithParams item in listCommand)
                    {
                        cmd = new SQLiteCommand();
                        IEnumerable<SQLiteParameter> parameters =
                            PrepareParameter(item.Parameters);
                        PrepareCommand(cmd, connection, transaction, item.CommandText, parameters);
                        resultCount += cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        cmd.Dispose();
                    }
                    transaction.Commit();
                    return resultCount;
                }
                catch (SQLiteException exception)
                {
                    if (null != transaction)
                    {
                        transaction.Rollback();
                    }
                    Log.Error(exception.Message, moduleName);
                    Log.Inner(exception.StackTrace, moduleName);
                    return (-1);
                }
                finally
                {
                    if (null != cmd)
                    {
                        cmd.Dispose();
                    }
                    attachCmd.Dispose();
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// 清理碎片
        /// </summary>
        public void ClearSpace()
        {
            // Runs VACUUM, which rebuilds the whole database file to give back space left by
            // deleted rows; it can take a while on a large file, and errors are only logged.
            using (SQLiteConnection connection = new SQLiteConnection(CurrentConnectionString))
            {
                SetConnectionPwd(connection, password);
                using (SQLiteCommand command = new SQLiteCommand("Vacuum", connection))
                {
                   try
                   {
                       connection.Open();
                       command.ExecuteNonQuery();
                   }
                   catch (SQLiteException exception)
                   {
                       Log.Error(exception.Message, moduleName);
                       Log.Error(exception.StackTrace, moduleName);
                       return;
                    }
                   finally
                   {
                       command.Dispose();
                       connection.Close();
                       connection.Dispose();
                   }
                }
            }
        }

        #endregion Add Update Delete

        #region Select

        /// <summary>
        /// 执行一条SQL语句，返回单个结果
        /// </summary>
        public object GetSingle(string sql)
        {
            // ExecuteScalar yields the first column of the first row.
            using (SQLiteConnection connection = new SQLiteConnection(CurrentConnectionString))
            {
                SetConnectionPwd(connection, password);
                using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
                {
                    try
                    {
                        connection.Open();
                        object obj = cmd.ExecuteScalar();
                        // null comes back for no rows, for a NULL value and after a logged error,
                        // so callers cannot tell these apart. For example, SELECT MAX(OID) on an
                        // empty table gives DBNull, which is returned as null.
                        if (object.Equals(obj, null) || object.Equals(obj, DBNull.Value))
                        {
                            return null;
                        }
                        return obj;
                    }
                    catch (SQLiteException exception)
                    {
                        Log.Error(exception.Message, moduleName);
                        Log.Error(exception.StackTrace, moduleName);
                    }
                    finally
                    {
                        cmd.Dispose();
                        connection.Close();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 带参数的执行一条SQL语句，返回单个结果
        /// </summary>
        public object GetSingle(string sql, Dictionary<string, object> cmds)
        {
            // Unlike the overload without parameters, a NULL value is returned as DBNull.Value
            // rather than mapped to null; null still comes back for no rows or after a logged
            // error.
            using (SQLiteConnection connection = new SQLiteConnection(CurrentConnectionString))
            {
                SetConnectionPwd(connection, password);
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    try
                    {
                        PrepareCommand(cmd, connection, null, sql, PrepareParameter(cmds));
                        object obj = cmd.ExecuteScalar();
                        cmd.Parameters.Clear();
                        return obj;
                    }
                    catch (SQLiteException exception)
                    {
                        Log.Error(exception.Message, moduleName);
                        Log.Inner(exception.StackTrace, moduleName);
                    }
                    finally
                    {
                        cmd.Dispose();
                        connection.Close();
                        connection.Dispose();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 将Dictionary类的键值对中的key转变为SQLiteParameter类并返回List
        /// </summary>
        private static IEnumerable<SQLiteParameter> PrepareParameter(Dictionary<string, object> parameters)
        {
            // Each key becomes the parameter name verbatim and must match the placeholder in the
            // SQL, e.g. key "@oid" for "WHERE OID = @oid"; a null dictionary throws
            // NullReferenceException in the foreach.
            List<SQLiteParameter> objs = new List<SQLiteParameter>();
            foreach (KeyValuePair<string, object> parm in parameters)
            {
                objs.Add(new SQLiteParameter(parm.Key, parm.Value));
            }
            return objs;
        }

        /// <summary>
        /// 为指定的SQLiteCommand对象设置相应的属性
        /// </summary>
        private static void PrepareCommand(SQLiteCommand cmd, SQLiteConnection conn, SQLiteTransaction trans,
            string cmdText, IEnumerable<SQLiteParameter> cmdParms)
        {
            // Only a closed connection is opened, so the batch methods can reuse the connection
            // they already opened, with its transaction, for every item; calling Open on an open
            // connection would throw.
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            cmd.Connection = conn;
            cmd.CommandText = cmdText;

            if (trans != null)
            {
                cmd.Transaction = trans;
            }
            cmd.CommandType = CommandType.Text; //SQLite语句

            if (cmdParms != null)
            {
                foreach (SQLiteParameter parameter in cmdParms)
                {
                    // A null Value is replaced with DBNull.Value so the placeholder binds SQL
                    // NULL; e.g. {"@remark", null} stores NULL. Parameters from PrepareParameter
                    // keep the default Input direction, so this applies to every null value.
                    if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) && parameter.Value == null)
                    {
                        parameter.Value = DBNull.Value;
                    }
                    cmd.Parameters.Add(parameter);
                }
            }
        }

        #endregion Select
    }
}
