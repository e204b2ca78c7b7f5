/*
 * Renders the account page's view for the Index action, with no model.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace ChatSystem.Controllers
{
    public class my_accountController : Controller
    {
        public ActionResult Index()
        {
            // The view name comes from the action, so this renders Index.
            return View();
        }
    }
}
