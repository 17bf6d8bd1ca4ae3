namespace Evvovik.IO
{
    /// <summary>
    /// Default <see cref="IFileSystem" />; the hosting core only registers it.
    /// </summary>
    public class FileSystem : IFileSystem
    {
    }
}
