/*
 * Maps SignalR hubs into the OWIN pipeline at the default "/signalr" path.
 */
using Microsoft.Owin;
using Owin;
using System.Web;

namespace ChatSystem.ChatHub
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            app.MapSignalR();
        }
    }
}
