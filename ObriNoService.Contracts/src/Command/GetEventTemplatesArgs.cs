/*
 * Parameterless request whose Response returns EventTemplateListInfo items; each item's
 * TemplateParameters text is what TemplateParser reads to build EventTemplateArgs.
 */
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// Lists the saved event templates.
    /// </summary>
    public class GetEventTemplatesArgs : CommandArgsBase<GetEventTemplatesArgs.Response>
    {
        public static readonly string Command = "GETTPL";

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public EventTemplateListInfo[] Templates { get; set; }
        }
    }
}
