namespace MirPlugin.Common
{
    /// <summary>
    /// 记录任务的当前状态
    /// </summary>
    public enum JobStutas
    {
        /// <summary>
        /// 任务正在执行中
        /// </summary>
        Execute = 0,
        /// <summary>
        /// 任务正在等待下次调度过程中
        /// </summary>
        Interval = 1,
        /// <summary>
        /// 任务需要主动等待下次的调度
        /// </summary>
        Cooldown = 2
    }
}
