/*
 * Request to store a report image, given as a file name and raw bytes; the nested Response returns
 * an ImageInfo for the stored image.
 */
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    public class AddReportImageArgs : CommandArgsBase<AddReportImageArgs.Response>
    {
        public static readonly string Command = "ADDRPTIMG";

        public string FileName { get; set; }
        

        public byte[] ImageData { get; set; }



        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public ImageInfo ImageInfo { get; set; }
        }
    }
}
