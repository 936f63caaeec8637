/*
 * Each request type here carries a RequestId Guid, and the generic base adds a Result slot typed
 * to that command's reply.
 */
using System;

namespace ObriNoService.Contracts.Command
{
    public abstract class CommandArgsBase
    {
        public Guid RequestId { get; set; }
    }

    public abstract class CommandArgsBase<TResponse> : CommandArgsBase where TResponse: ICommandResponse
    {
        public TResponse Result { get; set; }
    }
}
