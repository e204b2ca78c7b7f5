using System.IO;
using System.Web;
using System.Web.Mvc;

namespace ChatSystem.Filter
{
    public static class ImageHtmlHelpers
    {
        public static string ImageUrlFor(this HtmlHelper helper, string contentUrl)
        {
            var urlHelper = new UrlHelper(helper.ViewContext.RequestContext);
            if (!File.Exists(helper.ViewContext.HttpContext.Server.MapPath(contentUrl)))
                return urlHelper.Content("~/Content/images/none.png");
            return urlHelper.Content(contentUrl);
        }
    }
}
