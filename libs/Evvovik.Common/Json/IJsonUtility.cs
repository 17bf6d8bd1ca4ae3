namespace Evvovik.Json
{
    /// <summary>
    /// JSON helpers.
    /// </summary>
    public interface IJsonUtility
    {
    }
}
