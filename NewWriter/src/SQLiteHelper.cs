/*
 * Gives a caller one open SQLite connection to writer.db. The statement helpers name parameters
 * @p0, @p1 and so on in column order and pass them to the private ExecuteNonQuery, which binds
 * values under the same names. ExecuteQuery instead returns readers kept in listOpened; these stay
 * usable only until CloseConnection disposes them and closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;

namespace NewWriter
{
    /// <summary>
    /// 本地数据库：每个实例打开一个连接，用完调用CloseConnection。
    /// 数据库文件不存在时先建库建表（schema.sql）。
    /// </summary>
    public class SQLiteHelper
    {
        /// <summary>
        /// 数据库文件，放在程序目录下
        /// </summary>
        public static string DbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "writer.db");

        private SQLiteConnection connection;
        private List<IDisposable> listOpened = new List<IDisposable>();

        public SQLiteHelper()
        {
            // Tested before Open because opening creates an empty file, after which the check
            // would always find one.
            bool boolNew = !File.Exists(DbPath);
            connection = new SQLiteConnection("Data Source=" + DbPath + ";Version=3;");
            connection.Open();
            // 多个后台线程同时写库时等待，而不是马上报 database is locked
            new SQLiteCommand("PRAGMA busy_timeout=5000;", connection).ExecuteNonQuery();
            if (boolNew)
            {
                // Only the instance that found no file runs the embedded script, all of it through
                // one ExecuteNonQuery. A wrong resource name gives a null stream, and the
                // StreamReader constructor then throws.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("NewWriter.schema.sql"))
                using (StreamReader sr = new StreamReader(stream))
                using (SQLiteCommand cmd = new SQLiteCommand(sr.ReadToEnd(), connection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 原样执行SQL，返回读取器；begin; commit; delete 等语句在此执行
        /// </summary>
        public SQLiteDataReader ExecuteQuery(string strSql)
        {
            // Neither object is disposed here, or the returned reader would be closed.
            // CloseConnection releases them, reader before command.
            SQLiteCommand cmd = new SQLiteCommand(strSql, connection);
            SQLiteDataReader reader = cmd.ExecuteReader();
            listOpened.Add(reader);
            listOpened.Add(cmd);
            return reader;
        }

        /// <summary>
        /// 插入一行，strColumns 形如 "col1,col2"，值按顺序作为参数传入
        /// </summary>
        public int InsertValues_WithC(string strTable, string strColumns, params string[] values)
        {
            string[] arrColumns = strColumns.Split(',');
            string[] arrParams = new string[arrColumns.Length];
            for (int i = 0; i < arrColumns.Length; i++)
            {
                // Example: strColumns "title,content" gives INSERT INTO t (title,content) VALUES
                // (@p0,@p1), with values[0] bound to @p0 and values[1] to @p1.
                arrParams[i] = "@p" + i.ToString();
            }
            string strSql = "INSERT INTO " + strTable + " (" + strColumns + ") VALUES (" + string.Join(",", arrParams) + ")";
            return ExecuteNonQuery(strSql, values);
        }

        public int UpdateValues(string strTable, string[] arrColumns, string[] values, string strKeyColumn, string strKeyValue, string strOperator = "=")
        {
            string[] arrSet = new string[arrColumns.Length];
            for (int i = 0; i < arrColumns.Length; i++)
            {
                // Example: columns {a,b} give SET a=@p0,b=@p1 WHERE key = @p2. The key value is
                // appended after values so it lands on @p2, which means values must have exactly
                // one item per column.
                arrSet[i] = arrColumns[i] + "=@p" + i.ToString();
            }
            string strSql = "UPDATE " + strTable + " SET " + string.Join(",", arrSet)
                + " WHERE " + strKeyColumn + " " + strOperator + " @p" + arrColumns.Length.ToString();
            List<string> listValues = new List<string>(values);
            listValues.Add(strKeyValue);
            return ExecuteNonQuery(strSql, listValues.ToArray());
        }

        /// <summary>
        /// 删除同时满足所有条件的行，条件为 列 运算符 值
        /// </summary>
        public int DeleteValuesAND(string strTable, string[] arrColumns, string[] values, string[] arrOperators)
        {
            string[] arrWhere = new string[arrColumns.Length];
            for (int i = 0; i < arrColumns.Length; i++)
            {
                // Index i pairs column, operator and value; for example {id,time} with {"=","<"}
                // gives id = @p0 AND time < @p1. An empty column array leaves nothing after WHERE,
                // and the statement fails.
                arrWhere[i] = arrColumns[i] + " " + arrOperators[i] + " @p" + i.ToString();
            }
            return ExecuteNonQuery("DELETE FROM " + strTable + " WHERE " + string.Join(" AND ", arrWhere), values);
        }

        /// <summary>
        /// 整理数据库文件，回收删除后留下的空间
        /// </summary>
        public void VACUUM()
        {
            // SQLite refuses VACUUM inside a transaction, so a begin run through ExecuteQuery must
            // be committed first.
            ExecuteNonQuery("VACUUM");
        }

        public void CloseConnection()
        {
            foreach (IDisposable item in listOpened)
            {
                item.Dispose();
            }
            // Clearing stops a second call from disposing the same objects again.
            listOpened.Clear();
            connection.Close();
        }

        private int ExecuteNonQuery(string strSql, params string[] values)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(strSql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // The i-th value always binds to @pi, matching the names the callers wrote
                    // into strSql.
                    cmd.Parameters.AddWithValue("@p" + i.ToString(), values[i]);
                }
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
