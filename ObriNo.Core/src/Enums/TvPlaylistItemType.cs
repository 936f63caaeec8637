/*
 * Playlist item kinds, each with a label; values start at 1, so zero is unnamed.
 */
using System.ComponentModel;

namespace ObriNo.Core.Enums
{
	public enum TvPlaylistItemType
	{
		[Description("Screen")]
		Screen = 1,

		[Description("Static image")]
		Image = 2,

		[Description("Video")]
		Video = 3,

		[Description("Web page")]
		Url = 4
	}
}
