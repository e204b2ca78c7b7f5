/*
 * Blocks an MVC action when the session has no UserID. The session is abandoned and the action
 * never runs: AJAX requests get an empty result and normal requests are redirected to /Home/Index.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace ChatSystem.Filter
{
    public class SessionExpireFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            HttpContext ctx = HttpContext.Current;

            if (HttpContext.Current.Session["UserID"] == null)
            {

                if (new HttpRequestWrapper(ctx.Request).IsAjaxRequest())
                {
                    HttpContext.Current.Session.Abandon();
                    // Marks the expiry in the per-request Items, because the empty result alone
                    // gives no sign of why nothing came back.
                    ctx.Items["SessionExpired"] = true;
                    filterContext.Result = new EmptyResult();
                    return;
                }
                else
                {
                    HttpContext.Current.Session.Abandon();
                    filterContext.Result = new RedirectResult("/Home/Index");
                    return;
                }

            }

            base.OnActionExecuting(filterContext);
        }
    }
}
