/*
 * Request arguments for the ADDBRK command, giving an event, a break name, and a start and end
 * time. The nested response returns the command identifier and the id of the new break.
 */
using ObriNoService.Contracts.Command;
using System;

namespace ObriNoService.Contracts.Command
{
    public class AddBreakArgs : CommandArgsBase<AddBreakArgs.Response>
	{
		public static readonly string Command = "ADDBRK";
		public int EventId { get; set; }
		public string Name { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }

		public class Response : CommandResponseBase
		{
			public override string CommandId { get { return AddBreakArgs.Command; } }

			public int BreakId { get; set; }
		}
	}
}
