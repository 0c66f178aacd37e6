/*
 * Returns the default view for the third-party licenses page, with read-only session state.
 */
using System.Web.Mvc;

namespace ActiveDirectoryLogin.Controllers
{
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class ThirdPartyLicensesController : Controller
    {
        public ActionResult Index()
        {
            return this.View();
        }
    }
}
