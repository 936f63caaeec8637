/*
 * Exposes the root resolution context and creates further resolution contexts.
 */
namespace ObriNo.Core.Infrastructure
{
    public interface IServiceLocator
    {
        IResolutionContext RootResolutionContext { get; }

        IResolutionContext CreateResolutionContext();
    }
}
