namespace Evvovik
{
    /// <summary>
    /// Default <see cref="IDateTimeProvider" />; the hosting core only registers it.
    /// </summary>
    public class DateTimeProvider : IDateTimeProvider
    {
    }
}
