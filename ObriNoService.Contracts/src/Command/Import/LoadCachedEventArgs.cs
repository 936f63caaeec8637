/*
 * Second step after LoadEventArgs: the ImportId returned with that loaded event is sent back along
 * with the promoter id, and the Response carries the same ImportEventDetailsInfo shape.
 */
using System;
using ObriNoService.Contracts.Dto.Import;

namespace ObriNoService.Contracts.Command.Import
{
    /// <summary>
    /// Loads an import cached by an earlier LoadEvent.
    /// </summary>
    public class LoadCachedEventArgs : CommandArgsBase<LoadCachedEventArgs.Response>
    {
        public static readonly string Command = "IMPLOADC";

        public int PromoterId { get; set; }

        public Guid ImportId { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public ImportEventDetailsInfo Event { get; set; }
        }
    }
}
