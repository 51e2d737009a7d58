using System;

namespace MirPlugin.Common
{
    /// <summary>
    /// 最近最少使用接口
    /// </summary>
    public interface LeastCache<TKey, TValue> : IDisposable
    {
        /// <summary>
        /// 将value值添加到key中
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        void Add(TKey key, TValue val);

        /// <summary>
        /// 获得key的值
        /// </summary>
        /// <param name="key"></param>
        TValue GetOrDefault(TKey key);

        /// <summary>
        /// 获取所有的值
        /// </summary>
        TValue[] Values();

        /// <summary>
        /// 获取数据的数量
        /// </summary>
        int Count();
    }
}
