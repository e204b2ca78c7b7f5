/*
 * Serves a plain index view and a partial view that renders one service provider record fetched
 * from the repository.
 */
using ActPal.Repository.Member;
using System;
using System.Web;
using System.Web.Mvc;

namespace ChatSystem.Controllers
{
    public class service_providerController : Controller
    {
        // GET: service_provider
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult _view_service_provider(int ServiceProvider_Id)
        {
            ServiceProviderRepository spr = new ServiceProviderRepository();


            // The id goes to the repository with the fixed "SP" argument, and the returned record
            // becomes the partial view's model.
            return PartialView(spr.getServiceProviderByMemId(ServiceProvider_Id, "SP"));
        }
    }
}
