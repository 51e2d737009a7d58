using System;
using System.Collections.Generic;

namespace MirPlugin.Event.UserAttributeCache
{
    /// <summary>
    /// 人物的一条属性: type 大类型(0 身上物品), attrType 属性类型, valueType 0 绝对值 1 百分比
    /// </summary>
    public class UserAttrItem
    {
        public string userName;
        public int type;
        public int attrType;
        public int valueType;
        public decimal value;
        public DateTime expireDate;

        public UserAttrItem Copy()
        {
            return (UserAttrItem)MemberwiseClone();
        }
    }

    /// <summary>
    /// Two items are equal when type, attrType, valueType and value are.
    /// </summary>
    public class QueryAttrCompare : IEqualityComparer<UserAttrItem>
    {
        public bool Equals(UserAttrItem x, UserAttrItem y)
        {
            if (x == null || y == null) return x == y;
            return x.type == y.type && x.attrType == y.attrType && x.valueType == y.valueType && x.value == y.value;
        }

        public int GetHashCode(UserAttrItem obj)
        {
            return obj == null ? 0 : (obj.type * 397 ^ obj.attrType) * 397 ^ obj.valueType;
        }
    }
}
