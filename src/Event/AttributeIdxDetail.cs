namespace MirPlugin.Event
{
    /// <summary>
    /// 物品(或镶嵌)对应的属性: ID 物品编号, Type 属性类型, ValueType 0 绝对值 1 百分比
    /// </summary>
    public class AttributeIdxDetail
    {
        public int ID { get; set; }
        public int Type { get; set; }
        public int ValueType { get; set; }
        public decimal Value { get; set; }
    }

    /// <summary>
    /// 自定义属性位置对应的属性类型
    /// </summary>
    public class AttributeCustomMap
    {
        public int ID { get; set; }
        public int MapID { get; set; }
    }

    /// <summary>
    /// 属性类型(减去10000)对应的脚本标签
    /// </summary>
    public class AttributeEventDetail
    {
        public int ID { get; set; }
        public string Event { get; set; }
    }
}
