using Caliburn.Micro;

namespace ObriNo.Core.UI.Infrastructure
{
    /// <summary>
    /// Base of the view models and rows that raise property changes (Set, NotifyOfPropertyChange) but are no screen.
    /// </summary>
    public class NotifyObject : PropertyChangedBase
    {
    }
}
