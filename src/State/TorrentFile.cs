/*
 * Pairs a file path with its download priority for saved torrent state.
 */
using System.IO;
using System.Xml.Serialization;
using MonoTorrent.Common;

namespace Torrent.State
{
	public class TorrentFile
	{
		public string Path
		{
			get;
			set;
		}

		public Priority Priority
		{
			get;
			set;
		}
	}
}
