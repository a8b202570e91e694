/*
 * Holds one torrent's saved state for XML serialization: flags and position become attributes,
 * while hash, files and raw data become child elements.
 */
using MonoTorrent.Common;
using System.Xml.Serialization;
using Windows.Storage;

namespace Torrent.State
{
	public class TorrentState
	{
		public string Hash
		{
			get;
			set;
		}

		public TorrentFileCollection Files {
			get;
			set;
		}

		[XmlAttribute]
		public bool Stopped
		{
			get;
			set;
		}

		[XmlAttribute]
		public int Position
		{
			get;
			set;
		}

		[XmlAttribute]
		public bool IsSuspendedByUser
		{
			get;
			set;
		}

		/// <summary>
		/// The byte array is written as base64 text.
		/// </summary>
		[XmlElement]
		public byte[] Data
		{
			get;
			set;
		}

		[XmlAttribute]
		public bool PushPriority
		{
			get;
			set;
		}
	}
}
