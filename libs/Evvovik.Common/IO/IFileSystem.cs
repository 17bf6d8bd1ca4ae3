namespace Evvovik.IO
{
    /// <summary>
    /// File system access.
    /// </summary>
    public interface IFileSystem
    {
    }
}
