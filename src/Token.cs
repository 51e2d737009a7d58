/*
 * Holds one issued token: its key, its random value and the number of successful checks left.
 */
using System.Collections.Concurrent;

namespace MirPlugin
{
    public class Token
    {
        public string key
        {
            get;
            set;
        }

        public string value
        {
            get;
            set;
        }
        public ushort ticks
        {
            get;
            set;
        }
    }
}
