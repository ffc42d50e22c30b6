using System;
using System.IO;
using NewWriter;
using Xunit;

namespace NewWriter.Tests
{
    public class SQLiteHelperTests
    {
        [Fact]
        public void Probe()
        {
            SQLiteHelper.DbPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            SQLiteHelper sh = new SQLiteHelper();
            sh.InsertValues_WithC("wr_sucai_local", "content,sort_name", "a'b", "常识");
            var r = sh.ExecuteQuery("select content, creater_id, total_like from wr_sucai_local");
            Assert.True(r.Read());
            Assert.Equal("a'b", r["content"].ToString());
            Assert.Equal("0", r["creater_id"].ToString());
            sh.CloseConnection();
        }
    }
}
