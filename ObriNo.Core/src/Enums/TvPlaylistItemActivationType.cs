/*
 * Flags for the session states that make a playlist item active. Any is 0x00F, the OR of all four
 * state bits 1, 2, 4 and 8.
 */
using System;
using System.ComponentModel;

namespace ObriNo.Core.Enums
{
	[Flags]
	public enum TvPlaylistItemActivationType
	{
		None = 0,

		[Description("Session ready")]
		SessionLoaded = 0x001,

		[Description("Session running")]
		SessionRunning = 0x002,

		[Description("Session finished")]
		SessionFinished = 0x004,

		[Description("No active session")]
		SessionNotActive = 0x008,

		[Description("Any session status")]
		Any = 0x00F
	}
}
