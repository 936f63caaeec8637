/*
 * Request to register a printer under a display name, with counts of results and grids and a
 * default flag; the nested Response returns the new printer's id.
 */
namespace ObriNoService.Contracts.Command
{
    public class AddPrinterArgs : CommandArgsBase<AddPrinterArgs.Response>
    {
        public static readonly string Command = "ADDPRT";

        public string FriendlyName { get; set; }

        public string PrinterName { get; set; }

        public int NumberOfResults { get; set; }

        public int NumberOfGrids { get; set; }

        public bool IsDefault { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            /// <summary>
            /// Nullable, so the reply may hold no id.
            /// </summary>
            public int? PrinterId { get; set; }
        }
    }
}
