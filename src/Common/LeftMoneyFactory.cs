using System.Collections.Concurrent;

namespace MirPlugin.Common
{
    /// <summary>
    /// 红包,按创建人的名字保存
    /// </summary>
    public static class LeftMoneyFactory
    {
        public static ConcurrentDictionary<string, LeftMoneyPackage> LeftMoneyPackages = new ConcurrentDictionary<string, LeftMoneyPackage>();

        public static LeftMoneyPackage Get(string key)
        {
            LeftMoneyPackage package;
            return key != null && LeftMoneyPackages.TryGetValue(key, out package) ? package : null;
        }

        public static bool Set(string name, int size, double money, bool repeat)
        {
            if (size <= 0 || money <= 0) return false;
            LeftMoneyPackages[name] = new LeftMoneyPackage { Size = size, Money = money, Repeat = repeat };
            return true;
        }

        /// <summary>
        /// Takes a random share (at most twice the average, in cents; the last one takes the rest)
        /// off the package. 0 when it is empty or the name has claimed it already without Repeat.
        /// </summary>
        public static double get(LeftMoneyPackage p, string userName)
        {
            lock (p)
            {
                if (p.Size <= 0 || (!p.Repeat && p.userList.Contains(userName))) return 0;
                double share = p.Money;
                if (p.Size > 1)
                {
                    var cents = (int)System.Math.Round(p.Money * 100);
                    share = System.Math.Min(RandomCommon.Get(1, System.Math.Max(1, cents * 2 / p.Size)), cents - (p.Size - 1)) / 100.0;
                    if (share < 0) share = 0;
                }
                p.Money -= share;
                p.Size--;
                p.userList.Add(userName);
                return share;
            }
        }
    }
}
