namespace Evvovik.Registration
{
    /// <summary>
    /// Default <see cref="IRegistrationClientFactory" />; the hosting core only registers it.
    /// </summary>
    public class RegistrationClientFactory : IRegistrationClientFactory
    {
    }
}
