/*
 * Renders the dashboard page's default view, passing no model.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace ChatSystem.Controllers
{
    public class dashboardController : Controller
    {
        // GET: dashboard
        public ActionResult Index()
        {
            // View name comes from the action name, Index.
            return View();
        }
    }
}
