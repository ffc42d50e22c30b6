/*
 * A tree node whose Children starts as an empty list, so child nodes can be added without a null
 * check.
 */
using System.Collections.Generic;

namespace cl
{
    /// <summary>
    /// 标签树的节点
    /// </summary>
    public class PropertyNodeItem
    {
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public List<PropertyNodeItem> Children { get; set; }

        public PropertyNodeItem()
        {
            Children = new List<PropertyNodeItem>();
        }
    }
}
