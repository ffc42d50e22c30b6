/*
 * Data-only classes with no logic. Each result wrapper pairs a count named total with a list named
 * result. UpdateFanWenListUtil reuses UpdateSucaiItem, so both package lists share one row shape.
 */
using System.Collections.Generic;

namespace NewWriter
{
    /// <summary>
    /// 素材搜索与素材包详情的返回结果
    /// </summary>
    public class SearchResultUtil
    {
        public int total { get; set; }
        public List<ResultItem> result { get; set; }
    }

    public class ResultItem
    {
        public int Id { get; set; }
        public string Content { get; set; }
        public string Sort_name { get; set; }
    }

    /// <summary>
    /// 素材列表中的一行：Id为序号，Sc_Id为数据库主键
    /// </summary>
    public class DgSearchContent
    {
        public int Id { get; set; }
        public int Sc_Id { get; set; }
        public string Content { get; set; }
        public string Tag { get; set; }
    }

    public class TiaoZhanResultUtil
    {
        public int total { get; set; }
        public List<TiaoZhanItem> result { get; set; }
    }

    /// <summary>
    /// 素材包、范文包列表
    /// </summary>
    public class UpdateSucaiListUtil
    {
        public int total { get; set; }
        public List<UpdateSucaiItem> result { get; set; }
    }

    public class UpdateFanWenListUtil
    {
        public int total { get; set; }
        public List<UpdateSucaiItem> result { get; set; }
    }

    public class UpdateSucaiItem
    {
        public int Package_Id { get; set; }
        public string Name { get; set; }
    }
}
