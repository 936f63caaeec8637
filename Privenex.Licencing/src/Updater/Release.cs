using System;

namespace Privenex.Updater
{
    /// <summary>
    /// A release the update server lists.
    /// </summary>
    public class Release
    {
        public string Product { get; set; }

        public string Version { get; set; }

        public DateTime CreatedAt { get; set; }

        public string Notes { get; set; }
    }
}
