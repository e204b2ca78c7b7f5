/*
 * Serves the support chat page by rendering a view without any model.
 */
using System.Web;
using System.Web.Mvc;
using DBConnection;
using ViewModels;
using Models;
using System.Data.Entity;
using System.Xml.XPath;

namespace ChatSystem.Controllers
{
    public class AdminController : Controller
    {
        //
        // GET: /Admin/
        public ActionResult support_chat()
        {
            // With no name given, MVC resolves the view named after this action.
            return View();
        }
    }
}
