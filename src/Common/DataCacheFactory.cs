/*
 * Loads a table of keyed resource entries into the static ResourceCacheItems dictionary and hands
 * out entries by key, optionally formatting their text with caller arguments. All loading goes
 * through ReaderResourceCacheItems. It does nothing while the dictionary is non-null. Otherwise it
 * picks a source from the configured resource path: a URL to download, a local file with an
 * extension, or else a database table read by InitSQL. Register and ClearResourceCacheItems set
 * the dictionary to null before calling it, which forces a reload. Every GetResourceCache(string)
 * lookup calls it first, so a load that left the dictionary null is retried on the next lookup.
 */
namespace MirPlugin.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using MirPlugin.Data;

    /// <summary>
    ///  配置
    /// </summary>
    public static class DataCacheFactory
    {
        /// <summary>
        /// 资源协议
        /// </summary>
        public static IDictionary<string, ResourceCacheItem> ResourceCacheItems { get; private set; } = null;

        /// <summary>
        /// 数据包编号
        /// </summary>
        public static string ResourcePackage { get; private set; }

        /// <summary>
        /// 默认依赖注入
        /// </summary>
        public static void Register(IConfig config)
        {
            LogHelper.Info("load Resource");
            // Nulling the dictionary first is what makes the following call reload, because
            // ReaderResourceCacheItems skips all work while any dictionary is present.
            ResourceCacheItems = null;
            ReaderResourceCacheItems();
        }

        /// <summary>
        /// 刷新缓存
        /// </summary>
        public static void ClearResourceCacheItems()
        {
            // Same reset-then-load sequence as Register, so changes in the configured source are
            // picked up without restarting.
            ResourceCacheItems = null;
            ReaderResourceCacheItems();
        }


        /// <summary>
        /// 获取数据数据信息
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public static ResourceCacheItem GetResourceCache(SQLUserCmd.ProcExpressionItem proc)
        {
            var key = proc.ProcKey;

            // Forwards the expression's key together with its ProcParams, so the cached text is
            // formatted with those parameters.
            return GetResourceCache(key, proc.ProcParams);
        }

        public static ResourceCacheItem GetResourceCache(string key,params object[] Params)
        {
            // An unknown key, or no dictionary after a failed load, gives null rather than an
            // exception.
            var lookup = GetResourceCache(key);
            if(lookup.Item1 == false)
            {
                return null;
            }

            // Formatting is applied to the object returned by Copy(), and only that object's
            // Resource is reassigned, so the entry held in ResourceCacheItems keeps its {0}-style
            // placeholders for later calls. For example, a Resource of 'id={0}' with Params [5]
            // returns an item whose Resource is 'id=5'.
            var resource = lookup.Item2.Copy();
            // With null or empty Params the text is returned unformatted, braces included; a
            // placeholder index beyond Params.Length makes string.Format throw a FormatException
            // to the caller.
            if (Params != null && Params.Any() )
            {
                resource.Resource = string.Format(resource.Resource, Params);
            }
            return resource;
        }

        /// <summary>
        /// 获取数据数据信息
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static Tuple<bool, ResourceCacheItem> GetResourceCache(string key)
        {

            // Loads on first use; once the dictionary exists, this call returns immediately.
            ReaderResourceCacheItems();
            // A null dictionary and a missing key both lead to the (false, null) result.
            ResourceCacheItem item = ResourceCacheItems != null && ResourceCacheItems.ContainsKey(key) ? ResourceCacheItems[key] : null;
            if (item == null)
            {
                return new Tuple<bool, ResourceCacheItem>(false, null);
            }
            return new Tuple<bool, ResourceCacheItem>(true, item);
        }

        private static void InitSQL(string file)
        {
            // The column order here must match the index++ sequence in the reader callback below:
            // Key, Resource, File, Cache, Len, Type.
            var sql = "select Key,Resource,File,Cache,Len,Type from ResourceCache";
            // Rows with a null or empty Key are dropped. A repeated Key makes ToDictionary throw,
            // so the assignment never happens; ReaderResourceCacheItems then catches and logs it,
            // and the dictionary stays null.
            ResourceCacheItems = SqlFactory.Instance
                .Reader<ResourceCacheItem>(sql, (seg ,o) => {
                var index = 0;
                o.Key = SqlFactory.Instance.ConvertString(seg, index++);
                o.Resource = SqlFactory.Instance.ConvertString(seg, index++);
                o.File = SqlFactory.Instance.ConvertString(seg, index++);
                // Cache is stored as an integer: 0 means false and any other value true.
                o.Cache = SqlFactory.Instance.ConvertInt(seg, index++)==0 ? false : true;
                o.Len = SqlFactory.Instance.ConvertInt(seg, index++);
                o.Type = SqlFactory.Instance.ConvertInt(seg, index++);
            })
                .Where(s=>!string.IsNullOrEmpty(s.Key))
                .ToDictionary(s => s.Key);

            if (ResourceCacheItems == null) ResourceCacheItems = new Dictionary<string, ResourceCacheItem>();
            foreach (var item in ResourceCacheItems)
            {
                if (!string.IsNullOrEmpty(item.Value.File))
                {
                    // A row that names a File gets its text from ConfigHelper.GetFiles, looked up
                    // with the configured resource path. Non-empty file text replaces the Resource
                    // column, while empty file text keeps the column value as a fallback.
                    var data = ConfigHelper.GetFiles(file, item.Value.File);
                    if (!string.IsNullOrEmpty(data))
                    {
                        item.Value.Resource = data;
                    }

                    if (string.IsNullOrEmpty(item.Value.Resource))
                    {
                        LogHelper.Warn("loding resource cache list error,key:" + item.Value.Key + " file is empty,path:" + item.Value.File);
                    }
                }

                // Runs for every row, so a row with a File and no text from either source logs
                // both this warning and the one above.
                if (string.IsNullOrEmpty(item.Value.Resource))
                {
                    LogHelper.Warn("loding resource cache list error,key:" + item.Value.Key + " file and resource is empty");
                }
            }
        }

        /// <summary>
        /// 读取协议库
        /// </summary>
        public static void ReaderResourceCacheItems()
        {
            // Null is the not-loaded state; a non-null dictionary, even an empty one, is never
            // reloaded here.
            if (ResourceCacheItems == null)
            {
                try
                {

                    // 获取配置文件的地址
                    var file = ConfigConst.GetConfig(ConfigConst.ResourcePath);
                    LogHelper.Debug(file);
                    // 判断是HTTP地址 还是 文本文件.


                    Regex reg = new Regex(@"((http|ftp|https)://)(([a-zA-Z0-9\._-]+\.[a-zA-Z]{2,6})|([0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}))(:[0-9]{1,4})*(/[a-zA-Z0-9\&%_\./-~-]*)?");
                    bool IsHTTP = true;



                    var txt = string.Empty;
                    var rSACryption = new RSACryption();
                    // The URL pattern is not anchored, so an http, https or ftp address found
                    // anywhere in the path selects the download branch.
                    if (reg.IsMatch(file))
                    {
                        LogHelper.Info("load http, path:" + file);
                        txt = rSACryption.DownloadFile(file);
                        IsHTTP = true;
                    }
                    else
                    {
                        // 判断是否有 扩展名 ,无扩展名 则为数据表.
                        reg = new Regex(@"\.[a-zA-Z0-9]{0,}$");
                        // A path ending in a dot plus letters or digits, for example
                        // 'res/items.json', counts as a file. A value with no extension, such as a
                        // bare name, falls through to the database branch.
                        if (reg.IsMatch(file))
                        {
                            LogHelper.Info("load file, path:" + file);
                            // Relative paths are resolved against the configured baseDir.
                            if (!System.IO.Path.IsPathRooted(file))
                            {
                                var baseDir = ConfigConst.GetConfig(ConfigConst.baseDir);
                                file = System.IO.Path.Combine(baseDir, file);
                            }

                            if (!System.IO.File.Exists(file))
                            {
                                LogHelper.Msg("not find file ,path:" + file);
                                // Returning here leaves ResourceCacheItems null and skips the
                                // count log below, so the next lookup tries the load again.
                                return;
                            };

                            using (StreamReader sr = new StreamReader(file))
                            {
                                txt = sr.ReadToEnd();
                            }
                            IsHTTP = true;
                        }
                        else
                        {
                            IsHTTP = false;
                        }
                    }


                    // Both downloaded text and local file text take this JSON path.
                    if (IsHTTP)
                    {


                        // When a resource password is configured, the text is AES-decrypted before
                        // parsing; without one, it must already be plain JSON.
                        if (!string.IsNullOrEmpty(ConfigConst.GetConfig(ConfigConst.ResourcePassword)))
                        {
                            txt = rSACryption.AESDecrypt(txt, ConfigConst.GetConfig(ConfigConst.ResourcePassword), "try_v_1.0");
                        }
                        // Unlike InitSQL, entries here are not filtered for empty keys and File is
                        // not resolved; a null or repeated Key makes ToDictionary throw into the
                        // catch below.
                        ResourceCacheItems = JsManage.Deserialize<IEnumerable<ResourceCacheItem>>(txt).ToDictionary(s => s.Key);

                        foreach (var dd in ResourceCacheItems)
                        {
                            if (string.IsNullOrEmpty(dd.Value.Resource))
                            {
                                LogHelper.Warn("loding resource cache list error,key:" + dd.Value.Key + " file and resource is empty");
                            }
                        }
                    }
                    else
                    {
                        LogHelper.Info("load sql, path:" + file);
                        // InitSQL receives the configured path, which it passes to
                        // ConfigHelper.GetFiles for rows that name a File.
                        file = ConfigConst.GetConfig(ConfigConst.ResourcePath);
                        InitSQL(file);
                    }


                }
                catch (System.Exception ex)
                {
                    // Failures are logged, not rethrown. If the exception came after
                    // ResourceCacheItems was assigned, that dictionary stays in place; otherwise
                    // it stays null and the next lookup retries.
                    LogHelper.Msg("loading resource cache list error,ex:" + ex.Message);
                    LogHelper.Warn("loading resource cache list error,ex:" + ex.StackTrace);
                }

                // Logs the loaded count after success or a caught failure, with 0 when nothing was
                // loaded.
                LogHelper.Info("loding resource cache list(" + (ResourceCacheItems == null ? 0 : ResourceCacheItems.Count) + ")");
            }

        }


    }
}
