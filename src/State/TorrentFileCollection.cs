/*
 * A list of torrent files that can also be looked up by path, using a linear search.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torrent.State
{
	public class TorrentFileCollection: List<TorrentFile>
	{
		public TorrentFileCollection()
		{
		}

		public TorrentFileCollection(IEnumerable<TorrentFile> data)
			: base(data)
		{
		}

		/// <summary>
		/// Throws if no file has that path, and the first match wins when paths repeat.
		/// </summary>
		public new TorrentFile this[string key]
		{
			get
			{
				return this.First(i => i.Path == key);
			}
		}

		public bool TryGetValue(string key, out TorrentFile value)
		{
			value = this.FirstOrDefault(i => i.Path == key);
			return value != null;
		}
	}
}
