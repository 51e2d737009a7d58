using System;

using System.Collections.Generic;

using MirPlugin.Event.UserAttributeCache;


namespace MirPlugin.Event
{
    /// <summary>
    /// Contract for a cache of attribute bonuses keyed by a game object pointer together with a
    /// character name. Entries may carry an expiry, and they are read back as per-attribute totals
    /// for the character or its pets.
    /// </summary>
    public interface IUserAttributeCacheEvent
    {
        /// <summary>
        /// Prepares the cache before any other member is used.
        /// </summary>
        void Init();
        /// <summary>
        /// Drops every entry for all characters.
        /// </summary>
        void Clear();
        /// <summary>
        /// Removes entries whose validity period has run out. Entries stored as permanent are not
        /// expired here.
        /// </summary>
        void DeleteExpire();
        /// <summary>
        /// Releases what is held for a character leaving the game. Both the pointer and the name
        /// are passed because entries are keyed by both.
        /// </summary>
        void OfflineUser(IntPtr baseObject, string userName);
        /// <summary>
        /// 查询对应人物的道具对象
        /// </summary>
        /// <param name="baseObject"></param>
        /// <param name="userName"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        IEnumerable<UserAttrItem> QueryUserItem(IntPtr baseObject, string userName, Func<UserAttrItem, bool> where = null);

        /// <summary>
        /// 删除对应人物的道具对象
        /// </summary>
        /// <param name="baseObject"></param>
        /// <param name="userName"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        void DeleteItem(IntPtr baseObject, string userName, Func<UserAttrItem, bool> where = null);

        /// <summary>
        /// 清空指定人物的属性值
        /// </summary>
        /// <param name="baseObject"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        void CleanTypeValue(IntPtr baseObject, string userName, Func<UserAttrItem, bool> where = null);
        /// <summary>
        /// Stores a batch of attribute details under one major type, all with the same validity
        /// period.
        /// </summary>
        void Set(IntPtr baseObject, string userName, int type, IEnumerable<AttributeIdxDetail> source, TimeSpan timeSpan);

        /// <summary>
        /// 记录道具属性值到缓存中
        /// </summary>
        /// <param name="baseObject">要绑定的对象,同时做记录的时间参考</param>
        /// <param name="userName"> 要绑定的人物名字</param>
        /// <param name="type">大类型<see cref="UserAttrItem.Type"/></param>
        /// <param name="attrType">类型<see cref="UserAttrItem.AttrType"/></param>
        /// <param name="valueType">类型 0 绝对值(比如防御力) 1 百分比属性(比如双防暴击) 2物品暴击(戴盔甲的防暴击100%</param>
        /// <param name="value">值</param>
        /// <param name="timeSpan">有效期 如果TimeSpan.MinValue 代表它是超时属性,永久保存</param>
        void Set(IntPtr baseObject, string userName, int type, int attrType, int valueType, decimal value, TimeSpan timeSpan);
        /// <summary>
        /// Totals the matching entries into a map from attribute number to a pair of decimals. A
        /// null filter means every entry for that character is included.
        /// </summary>
        Dictionary<int, Tuple<decimal, decimal>> QueryAttritube(IntPtr baseObject, string userName, Func<UserAttrItem, bool> where = null);

        /// <summary>
        /// 查询宠物属性变化列表
        /// </summary>
        /// <param name="baseObject"></param>
        /// <param name="userName"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        Dictionary<int, Tuple<decimal, decimal>> QueryMonsterAttritube(IntPtr baseObject, string userName, Func<UserAttrItem, bool> where = null);

    }
}
