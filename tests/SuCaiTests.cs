/*
 * Each test sets SQLiteHelper to a new, unique database path in the temp folder and inserts one
 * row into wr_sucai_local as the save button does. It then reads rows back through LocalSortList,
 * a copy of the local list query that filters by sort name and by search words.
 * UserUtil.longUserId is static state: the test sets it before inserting, and Dispose puts it back
 * to 0 so later tests don't inherit the creator id.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace NewWriter.Tests
{
    /// <summary>
    /// 新建素材 as Fm_NewSuCai saves it, read back as Page_Local lists a sort.
    /// </summary>
    public class SuCaiTests : IDisposable
    {
        public SuCaiTests()
        {
            // xUnit builds a new instance for each test, so every test gets its own Guid-named
            // file. The static path is set before any helper is created.
            SQLiteHelper.DbPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        }

        public void Dispose()
        {
            UserUtil.longUserId = 0;
        }

        [Fact]
        public void NewSuCai_Saved_IsListedInItsSortOnly()
        {
            UserUtil.longUserId = 5;
            // Fm_NewSuCai.BtnSave_Click
            SQLiteHelper sh = new SQLiteHelper();
            // The content holds single quotes, so the insert must store them literally for the
            // later LIKE match to find the row.
            sh.InsertValues_WithC("wr_sucai_local", "content,creater_id,create_time,sort_name",
                "坚持'稳中求进'工作总基调", UserUtil.longUserId.ToString(), DateTime.Now.ToString("s"), "警句");
            sh.CloseConnection();

            // The search splits on the full-width comma into "稳中求进" and "总基调". Each becomes a LIKE
            // clause, and both occur in the stored content, so exactly that one row comes back.
            Assert.Equal(new[] { "坚持'稳中求进'工作总基调" }, LocalSortList("警句", "稳中求进，总基调"));
            // An empty search adds no LIKE clause, so the sort_name filter alone decides, and the
            // row's sort differs.
            Assert.Empty(LocalSortList("常识", ""));
        }

        /// <summary>
        /// Page_Local.getSearchResultList's query.
        /// </summary>
        private static List<string> LocalSortList(string strSort, string strSearch)
        {
            List<string> listResult = new List<string>();
            SQLiteHelper _helper = new SQLiteHelper();
            string sql = @"SELECT  sc_id,content FROM wr_sucai_local where sort_name='" + strSort + "' ";
            char[] Mychar = { ',', '，', ' ', '　', '.', '。' };
            // Consecutive separators or an empty search produce empty entries; the length check
            // below drops them, so no "like '%%'" clause is added.
            String[] arrSearch = strSearch.Split(Mychar);
            foreach (String strTemp in arrSearch)
            {
                string strT = strTemp.ToString();
                if (strT.Length > 0)
                {
                    sql += "  and content like '%" + strT.Replace("'", "''") + "%' ";
                }
            }
            // Newest rows come first, capped at CommonConfig.MAX_LOCAL.
            sql += " order by sc_id desc limit " + CommonConfig.MAX_LOCAL.ToString();
            using (SQLiteDataReader reader = _helper.ExecuteQuery(sql))
            {
                while (reader.Read())
                {
                    listResult.Add(reader["content"].ToString());
                }
                _helper.CloseConnection();
            }
            return listResult;
        }
    }
}
