/*
 * Plain data holder pairing two integer identifiers with an event string.
 */
namespace MirPlugin.Event
{
    public class AttributeEvent
    {
        public int ID { get; set; }
        public int CallID { get; set; }
        public string CallEvent { get; set; }
    }
}
