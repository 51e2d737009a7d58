/*
 * Provides a static Register entry point that takes the configuration object.
 */
using System.Collections.Concurrent;

namespace MirPlugin.Common
{
    public class SchedulerFactory
    {
        public static void Register(IConfig config)
        {

        }
    }
}
