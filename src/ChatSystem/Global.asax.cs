using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace ChatSystem
{
    /// <summary>
    /// Application hooks: the route table is filled once at start, and each request takes its user
    /// from the session.
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }

        // The member logged in on the session is the request's user; the chat hub reads him as Context.User.
        protected void Application_PostAcquireRequestState()
        {
            // Session is null for requests served without session state, and such requests keep
            // the user they already had.
            if (Context.Session != null && Context.Session["UserID"] != null)
            {
                // The identity's name is the session's UserID as text, and the principal carries
                // no roles.
                Context.User = new GenericPrincipal(new GenericIdentity(Context.Session["UserID"].ToString()), new string[0]);
            }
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
