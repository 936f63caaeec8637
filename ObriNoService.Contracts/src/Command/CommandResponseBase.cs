/*
 * Common reply fields: each reply names its command through CommandId and reports success, an
 * error text and elapsed server time.
 */
using System;

namespace ObriNoService.Contracts.Command
{
    public abstract class CommandResponseBase : ICommandResponse
    {
        public abstract string CommandId { get;  }

        public bool Success { get; set; }

        public string Error { get; set; }

        public TimeSpan ElapsedServerTime { get; set; }
    }
}
