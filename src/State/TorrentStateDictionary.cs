/*
 * A list of torrent states searched linearly by hash. The indexer throws when the hash is absent,
 * while TryGetValue returns false with a null value.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torrent.State
{
	public class TorrentStateDictionary: List<TorrentState>
	{
		public TorrentStateDictionary()
		{
		}

		public new TorrentState this[string key]
		{
			get
			{
				return this.First(i => i.Hash == key);
			}
		}

		public bool TryGetValue(string key, out TorrentState value)
		{
			value = this.FirstOrDefault(i => i.Hash == key);
			return value != null;
		}
	}
}
