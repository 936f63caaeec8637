/*
 * Request to store a signature image from a file name and raw bytes, shaped like the report-image
 * request; its nested Response returns an ImageInfo.
 */
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    public class AddSignatureImageArgs : CommandArgsBase<AddSignatureImageArgs.Response>
    {
        public static readonly string Command = "ADDSIGIMG";

        public string FileName { get; set; }
        

        public byte[] ImageData { get; set; }



        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public ImageInfo ImageInfo { get; set; }
        }
    }
}
