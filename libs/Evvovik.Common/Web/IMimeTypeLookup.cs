namespace Evvovik.Web
{
    /// <summary>
    /// Finds the MIME type of a file name.
    /// </summary>
    public interface IMimeTypeLookup
    {
    }
}
