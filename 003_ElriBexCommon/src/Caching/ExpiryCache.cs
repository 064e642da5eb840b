using System;
using System.Collections;

namespace ElriBex.Common.Caching
{
	/// <summary>
	/// キャッシュ
	/// </summary>
	public class ExpiryCache
	{
		/// <summary>
		/// キャッシュ
		/// </summary>
		private Hashtable cache = new Hashtable();
		/// <summary>
		/// キャッシュ時間
		/// </summary>
		private Hashtable expirys = new Hashtable();
		
		/// <summary>
		/// Expiryキャッシュ
		/// </summary>
		public ExpiryCache()
		{
		}

		/// <summary>
		/// キャッシュ時間にキャッシュを挿入する
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="val">値</param>
		/// <param name="expiry">有効日時</param>
		/// <returns>挿入した値</returns>
		public object Insert(string key, object val, DateTime expiry){
			// Both tables are written under the same key, and Get checks only expirys to decide
			// whether cache[key] is still valid. Inserting again replaces both the value and its
			// expiry.
			cache[key] = val;
			expirys[key] = expiry;
			return val;
		}

		/// <summary>
		/// キャッシュを取得する
		/// </summary>
		/// <param name="key">キー</param>
		/// <returns>キャッシュ</returns>
		public object Get(string key)
		{
			object val = expirys[key];
			if (val == null)
				return null;

			DateTime expiry = (DateTime)val;
			// Compared with local DateTime.Now, so expiry should be given in local time. An entry
			// is still returned at exactly its expiry time. Expired entries are dropped only when
			// they are read.
			if (DateTime.Now.CompareTo(expiry) > 0) {
				expirys.Remove(key);
				cache.Remove(key);
				return null;
			}
			return cache[key];
		}		
	}
}
