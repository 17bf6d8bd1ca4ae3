namespace Evvovik
{
    /// <summary>
    /// Gives new identifiers.
    /// </summary>
    public interface IGuidProvider
    {
    }
}
