namespace Evvovik.Registration
{
    /// <summary>
    /// Base of the clients of Evvovik services.
    /// </summary>
    public abstract class ServiceClientBase
    {
        /// <summary>
        /// The header that marks a response as coming from an action of a Evvovik service.
        /// </summary>
        public const string FromEvvovikServiceActionHeader = "X-From-Evvovik-Service-Action";
    }
}
