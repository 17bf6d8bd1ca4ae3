// Stand-in: replaces the Thinktecture abstraction of the same name, which no registry here serves.
namespace Thinktecture.Net.Adapters
{
    /// <summary>
    /// Stand-in; the hosting core only names it.
    /// </summary>
    public class IPAddressAdapter
    {
    }
}
