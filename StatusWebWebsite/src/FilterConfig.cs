/*
 * Registers HandleErrorAttribute globally, so unhandled MVC action exceptions go through its error
 * handling.
 */
using System.Web;
using System.Web.Mvc;

namespace StatusWebWebsite
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
