/*
 * Plain data holder pairing the JsString text with its Key and File; it has no logic.
 */
namespace MirPlugin.Common
{
    public class JsCacheEntity
    {
        public string JsString { get; set; }
        public string Key { get; set; }
        public string File { get; set; }
    }
}
