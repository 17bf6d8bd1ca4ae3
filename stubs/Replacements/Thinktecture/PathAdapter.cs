// Stand-in: replaces the Thinktecture abstraction of the same name, which no registry here serves.
namespace Thinktecture.IO.Adapters
{
    /// <summary>
    /// Stand-in; the hosting core only names it.
    /// </summary>
    public class PathAdapter : IPath
    {
    }
}
