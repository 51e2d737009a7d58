/*
 * Plain data holder of six settable properties; Copy returns a new instance with each property
 * assigned from this one, so setting a property on either object leaves the other unchanged.
 */
using System;
namespace MirPlugin.Common
{
	public class ResourceCacheItem
	{
		public string Key {
			get;
			set;
		}

		public string Resource {
			get;
			set;
		}

		public string File {
			get;
			set;
		}

		public bool Cache {
			get;
			set;
		}

		public int Len {
			get;
			set;
		}

		public int Type {
			get;
			set;
		}

		public ResourceCacheItem Copy ()
		{
			return new ResourceCacheItem () {
				Key = this.Key,
				Resource = this.Resource,
				File = this.File,
				Cache = this.Cache,
				Len = this.Len,
				Type = this.Type
			};
		}
	}
}
