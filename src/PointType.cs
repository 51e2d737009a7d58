/*
 * Describes one point type. A non-empty SystemName makes it a system type whose balance belongs to
 * that fixed account name.
 */
namespace MirPlugin
{
    public class PointType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int isSavePointAudit { get; set; }
        public string SystemName { get; set; }
        public string GotoStr { get; set; }
        public bool IsSystemService { get { return !string.IsNullOrEmpty(SystemName); } }
    }
}
