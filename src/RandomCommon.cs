/*
 * Supplies bounded random integers from a shared pre-shuffled pool and builds rounded power-curve
 * value series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Collections;

namespace MirPlugin
{
    public class RandomCommon
    {
        /// <summary>
        /// 预先生成好的随机数
        /// </summary>
        public static Queue<int> randomList = new Queue<int>();
        /// <summary>
        /// Draws from a shuffled permutation of 0..99999 that is rebuilt once 2000 or fewer values
        /// remain, then scales the draw into the range. For min 1, max 10 and draw 50000,
        /// 10*50000/100000 + 1 = 6. Results below zero are negated and results above max are
        /// reduced modulo max.
        /// </summary>
        public static int Get(int min, int max)
        {
            if (min == max) return min;
            const int count = 100000;

            if (randomList.Count <= count / 50)
            {
                randomList = new Queue<int>(Enumerable.Range(0, count).OrderBy(x => Guid.NewGuid()));
            }
            int draw = randomList.Dequeue();
            int range = max - min;
            int baseRandom = (int)((long)(range + 1) * draw / count) + min;
            baseRandom = baseRandom < 0 ? -baseRandom : baseRandom;
            baseRandom = baseRandom > max ? baseRandom % max : baseRandom;
            return baseRandom;
        }
        /// <summary>
        /// 曲线放大值
        /// 偏移量取值说明:
        /// -2至0为上凸曲线，0至1为抛物线，大于1为下凹曲线；
        /// -2至-4为强上凸曲线，数值越小上凸越强烈；
        /// 大于10为强下凹曲线，数值越大下凹越明显；
        /// -4至-2和1至10 为反S曲线，介于两者之间为直线。
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="max"></param>
        /// <param name="min"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static IEnumerable<double> Curvilinear(double offset, int max, int min, int count)
        {
            // Each value is min + span*(i/(count-1))^offset, rounded to two places. Offset 2, max
            // 10, min 0 and count 3 give 0, 2.5 and 10; a count of 0 gives an empty result.
            max = max - min;
            double[] result = new double[count];
            for (int i = 0; i < count; ++i)
            {
                // A single point stands at the start of the curve.
                result[i] = Math.Round(max * Math.Pow(1.0 * i / Math.Max(count - 1, 1), offset) + min, 2);
            }
            return result;
        }
    }
}
