using System;

namespace MirPlugin
{
    /// <summary>
    /// 配置文件类的实现接口
    /// </summary>
    public interface IConfig
    {
        /// <summary>
        /// 获取key值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        String Get(String key);

        /// <summary>
        /// Sets a key's value. StatisticsFactory.Register reads statisticsLabel, statisticsParams
        /// and statisticsFilter_1 onward through Get.
        /// </summary>
        void Set(String key, String value);

        ///<summary>重新加载</summary>
        void Refresh();

        /// <summary>
        /// 设置,且不refresh
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="value"></param>
        void SetNotRefresh(String keyName, String value);

        /// <summary>
        /// 保存
        /// </summary>
        void Save();
    }
}
