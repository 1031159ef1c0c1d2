using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using Models = StatusWebWebsite.Models;
using Controllers = StatusWebWebsite.Controllers;


namespace StatusWebWebsite.Views.JobLog
{
    public partial class ViewMFTLog : System.Web.UI.Page
    {
    }
}
