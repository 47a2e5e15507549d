/*
 * Caches theme bitmaps in a dictionary keyed by resource name plus optional size and tint. For
 * example, "Save" at size 16 with no tint is stored as "Save_16". Clear drops every entry.
 */
using System.Collections.Generic;
using System.Drawing;

namespace NaviModel
{
	public class BitmapCache
	{
		internal bool getImage(string resource, int? size, Color? colorscale, out Bitmap bm)
		{
			var key = getKey(resource, size, colorscale);
			return _cache.TryGetValue(key, out bm);
		}

		internal void set(string resource, int? size, Color? colorscale, Bitmap bm)
		{
			var key = getKey(resource, size, colorscale);
			_cache[key] = bm;
		}

		internal void Clear()
		{
			_cache.Clear();
		}

		static string getKey(string resource, int? size, Color? colorscale)
		{
			string s=resource;
			if (size != null)
				s += "_"+size;
			if(colorscale!=null)
				s += "_" + colorscale.Value.ToArgb();
			return s;
		}

		protected Dictionary<string, Bitmap> _cache = new Dictionary<string, Bitmap>();

	}
}
