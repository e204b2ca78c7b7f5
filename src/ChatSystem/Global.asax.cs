using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace ChatSystem
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }

        // An Ajax call that SessionExpireFilterAttribute found without a member answers 401 with an empty body.
        protected void Application_EndRequest()
        {
            if (Context.Items["SessionExpired"] != null)
            {
                Context.ClearError();
                Response.Clear();
                Response.StatusCode = 401;
            }
        }
    }
}
