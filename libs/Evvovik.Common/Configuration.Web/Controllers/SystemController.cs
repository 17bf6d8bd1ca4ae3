using Microsoft.AspNetCore.Mvc;

namespace Evvovik.Configuration.Web.Controllers
{
    /// <summary>
    /// Controller of the configuration web interface; its assembly is added to MVC as an application part.
    /// </summary>
    public class SystemController : Controller
    {
    }
}
