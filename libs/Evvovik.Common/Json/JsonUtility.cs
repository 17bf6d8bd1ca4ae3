namespace Evvovik.Json
{
    /// <summary>
    /// Default <see cref="IJsonUtility" />; the hosting core only registers it.
    /// </summary>
    public class JsonUtility : IJsonUtility
    {
    }
}
