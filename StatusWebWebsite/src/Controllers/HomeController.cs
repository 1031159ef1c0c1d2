using System.Web.Mvc;

namespace MvcApplication1.Controllers
{
    // The landing page (Views/Home/Index): the Default route's target and where Logoff returns.
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
