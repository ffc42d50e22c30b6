/*
 * Each test uses a new database path and adds work items with NewWork, which inserts them as the
 * new-item dialog stores them. Query runs a list query and returns each row's id and title,
 * closing the helper after reading. The first test moves an item from the open list to the done
 * list with UpdateValues. The second checks the query that picks up items above a known highest
 * id.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace NewWriter.Tests
{
    /// <summary>
    /// The work list as Fm_NewWork stores an item and Page_WorkList reads and ticks it.
    /// </summary>
    public class WorkListTests
    {
        // Page_WorkList's queries, copied exactly.
        private const string SQL_ONDO = "SELECT  list_id,title FROM wr_worklist  where is_done=0   order by done_time desc";
        /// <summary>
        /// is_done 0 and 1 separate the open and done lists; both put the latest done_time first.
        /// </summary>
        private const string SQL_DONE = "SELECT  list_id,title FROM wr_worklist  where is_done=1   order by done_time desc";

        public WorkListTests()
        {
            SQLiteHelper.DbPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        }

        private static void NewWork(string strTitle, string strContent)
        {
            SQLiteHelper sh = new SQLiteHelper();
            // New items start open and unsaved. Their done_time is the creation time in the
            // sortable "s" format, so text order follows time order.
            sh.InsertValues_WithC("wr_worklist", "title,content,is_done,is_save,done_time", strTitle, strContent, "0", "0", DateTime.Now.ToString("s"));
            sh.CloseConnection();
        }

        private static List<KeyValuePair<int, string>> Query(string strSql)
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            SQLiteHelper sh = new SQLiteHelper();
            SQLiteDataReader dr = sh.ExecuteQuery(strSql);
            while (dr.Read())
            {
                // list_id is read as text and parsed, so a non-numeric value would throw here.
                list.Add(new KeyValuePair<int, string>(int.Parse(dr["list_id"].ToString()), dr["title"].ToString()));
            }
            sh.CloseConnection();
            return list;
        }

        [Fact]
        public void NewWork_IsOpen_ThenTickedDone_MovesToDoneList()
        {
            // The quotes in the title check that it is stored and read back unchanged.
            NewWork("写'周报'", "周五前交");

            List<KeyValuePair<int, string>> listOnDo = Query(SQL_ONDO);
            Assert.Single(listOnDo);
            Assert.Equal("写'周报'", listOnDo[0].Value);
            Assert.Empty(Query(SQL_DONE));

            // Page_WorkList.WorkList_DoWork_Handler_CheckChanged with intIsDone = 1.
            SQLiteHelper sh = new SQLiteHelper();
            // This sets is_done to 1 and refreshes done_time only on the row whose list_id equals
            // the open item's id.
            sh.UpdateValues("wr_worklist", new string[] { "is_done", "is_save", "done_time" }, new string[] { "1", "0", DateTime.Now.ToString("s") }, "list_id", listOnDo[0].Key.ToString(), "=");
            sh.CloseConnection();

            Assert.Empty(Query(SQL_ONDO));
            List<KeyValuePair<int, string>> listDone = Query(SQL_DONE);
            Assert.Single(listDone);
            // The same key shows that the existing row moved lists rather than a new row
            // appearing.
            Assert.Equal(listOnDo[0].Key, listDone[0].Key);
        }

        [Fact]
        public void NewItemQuery_AboveMaxId_FindsOnlyTheNewRow()
        {
            NewWork("旧工作", "");
            // Only one row exists at this point, so element 0 holds its id.
            int intMaxId = Query(SQL_ONDO)[0].Key;

            NewWork("新工作", "");

            // Page_WorkList.BtnWorkList_New_Click after the dialog returns true.
            List<KeyValuePair<int, string>> listNew = Query("SELECT  list_id,title FROM wr_worklist  where is_done=0 and list_id>" + intMaxId.ToString() + "   order by done_time desc");
            Assert.Single(listNew);
            Assert.Equal("新工作", listNew[0].Value);
        }
    }
}
