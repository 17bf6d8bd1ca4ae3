namespace Evvovik.Web
{
    /// <summary>
    /// Default <see cref="IMimeTypeLookup" />; the hosting core only registers it.
    /// </summary>
    public class MimeTypeLookup : IMimeTypeLookup
    {
    }
}
