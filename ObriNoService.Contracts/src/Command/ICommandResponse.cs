namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// Reply contract shared by every command; CommandResponseBase is the usual implementation.
    /// </summary>
    public interface ICommandResponse
    {
        /// <summary>
        /// Command code of the request this reply answers.
        /// </summary>
        string CommandId { get; }

        bool Success { get; set; }

        string Error { get; set; }
    }
}
