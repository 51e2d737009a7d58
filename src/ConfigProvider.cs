using System;
using System.Collections.Generic;

namespace MirPlugin
{
    /// <summary>
    /// Collects setup actions and runs them in registration order against one config.
    /// </summary>
    public class ConfigFactory
    {
        private List<Action<IConfig>> RegisterList = new List<Action<IConfig>>();

        private IConfig Config { get; set; }

        public ConfigFactory(IConfig config)
        {
            Config = config;
        }

        public ConfigFactory Register(Action<IConfig> action)
        {
            RegisterList.Add(action);
            return this;
        }

        /// <summary>
        /// Returns true only if every action ran and both baseDir and envirDir are non-empty
        /// afterwards. The first exception stops the remaining actions and returns false.
        /// </summary>
        public bool Execute()
        {
            if (Config == null)
            {
                return false;
            }
            try
            {
                foreach (var action in RegisterList)
                {
                    action(Config);
                }
                return string.IsNullOrEmpty(Config.Get(ConfigConst.baseDir)) == false && string.IsNullOrEmpty(Config.Get(ConfigConst.envirDir)) == false;
            }
            catch (Exception ex)
            {
                LogHelper.Msg(ex.StackTrace);
                LogHelper.Msg(ex.Message);
                return false;
            }
        }
    }
}
