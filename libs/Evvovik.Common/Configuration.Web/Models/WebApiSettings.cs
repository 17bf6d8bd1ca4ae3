namespace Evvovik.Configuration.Web.Models
{
    /// <summary>
    /// The scheme and port on which the web API answers.
    /// </summary>
    public class WebApiSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebApiSettings" /> class.
        /// </summary>
        /// <param name="scheme">The scheme.</param>
        /// <param name="port">The port.</param>
        public WebApiSettings(string scheme, int port)
        {
        }
    }
}
