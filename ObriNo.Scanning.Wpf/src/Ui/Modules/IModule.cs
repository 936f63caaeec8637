using Caliburn.Micro;

namespace ObriNo.Scanning.Wpf.Ui.Modules
{
    /// <summary>
    /// A screen shown in the module list, sorted by Order.
    /// </summary>
    public interface IModule : IScreen
    {
        /// <summary>
        /// Name of the module.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Icon to show for the module.
        /// </summary>
        object Icon { get; }

        /// <summary>
        /// An indexed value that specified the position in module lists.
        /// </summary>
        int Order { get; }
    }
}
