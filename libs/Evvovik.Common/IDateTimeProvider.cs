namespace Evvovik
{
    /// <summary>
    /// Gives the current time.
    /// </summary>
    public interface IDateTimeProvider
    {
    }
}
