namespace Evvovik.Registration
{
    /// <summary>
    /// Creates registration clients.
    /// </summary>
    public interface IRegistrationClientFactory
    {
    }
}
