/*
 * Plain data holder for ProcSQL text with its Key, Lenght, File and Cache flag; it does no
 * validation.
 */
namespace MirPlugin.Common
{
    public class ProcCacheEntity
    {
        public string ProcSQL{get;set;}
        public string Key{get;set;}
        public int Lenght{get;set;}
        public string File{ get; set; }
        public bool Cache{get;set;}
    }
}
