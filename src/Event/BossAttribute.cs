namespace MirPlugin.Event
{
    /// <summary>
    /// Boss名称
    /// </summary>
    public class BossAttribute
    {
        public string name { get; set; }
    }
}
