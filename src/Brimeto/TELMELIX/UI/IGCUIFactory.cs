/*
 * Declares an empty interface with no members for implementers to provide.
 */
namespace Brimeto.TELMELIX.UI
{
    public interface IGCUIFactory
    {
    }
}
