// Stand-in for Microsoft.AspNet.SignalR 2 and Owin / Microsoft.Owin. Microsoft.AspNet.SignalR.Core 2.4.1
// is served, but its dependencies Owin, Microsoft.Owin, Microsoft.Owin.Security and the SystemWeb host
// are not, so this file holds only the members ChatHub, Startup and UserController use and does the
// work itself over plain HTTP under /signalr (JSON): connect, send (call a hub method), poll (take the
// client calls queued for a connection), disconnect. The page side is Scripts/chathub.js.
// Host: <system.web><httpModules><add name="SignalR" type="Microsoft.AspNet.SignalR.SignalRModule, ChatSystem" />
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Infrastructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Owin
{
    /// <summary>
    /// Empty here, unlike Owin's IAppBuilder, which offers Use, Build, New and Properties, so
    /// nothing can be added to a pipeline.
    /// </summary>
    public interface IAppBuilder { }
    public static class OwinExtensions
    {
        // Turns on the /signalr endpoint served by Microsoft.AspNet.SignalR.SignalRModule.
        public static IAppBuilder MapSignalR(this IAppBuilder app)
        {
            // Only sets a flag that SignalRModule checks on each request. SignalR's MapSignalR, by
            // contrast, adds its middleware to the OWIN pipeline at /signalr.
            Microsoft.AspNet.SignalR.SignalRModule.Mapped = true;
            return app;
        }
    }
}

namespace Microsoft.Owin { } // imported by Startup.cs; nothing in it is used

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    public interface IConnectionManager { IHubContext GetHubContext<T>() where T : Hub; }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    /// <summary>
    /// Groups and users are missing: SignalR's versions of these interfaces also offer Group,
    /// Groups, User and Users, and OthersInGroup on the caller side.
    /// </summary>
    public interface IHubConnectionContext<T> { T All { get; } T AllExcept(params string[] excludeConnectionIds); T Client(string connectionId); }
    public interface IHubCallerConnectionContext<T> : IHubConnectionContext<T> { T Caller { get; } T Others { get; } }

    public class HubCallerContext
    {
        public HubCallerContext(string connectionId, IPrincipal user)
        { ConnectionId = connectionId; User = user ?? new GenericPrincipal(new GenericIdentity(""), new string[0]); }
        public string ConnectionId { get; private set; }
        public IPrincipal User { get; private set; }
    }
}

namespace Microsoft.AspNet.SignalR
{
    public interface IHubContext { IHubConnectionContext<dynamic> Clients { get; } }
    /// <summary>
    /// Unlike SignalR's Hub, this one has no Groups property and is not IDisposable, so Run does
    /// not dispose an instance after a call.
    /// </summary>
    public abstract class Hub
    {
        public HubCallerContext Context { get; set; }
        public IHubCallerConnectionContext<dynamic> Clients { get; set; }
        public virtual Task OnConnected() => Task.FromResult(0);
        public virtual Task OnDisconnected(bool stopCalled) => Task.FromResult(0);
    }
    /// <summary>
    /// Only ConnectionManager is offered; SignalR's GlobalHost also has Configuration and
    /// DependencyResolver.
    /// </summary>
    public static class GlobalHost { public static IConnectionManager ConnectionManager { get; } = new ConnectionManager(); }

    class ConnectionManager : IConnectionManager
    {
        class HubContext : IHubContext { public IHubConnectionContext<dynamic> Clients { get; set; } }
        /// <summary>
        /// The hub is named by its class name only, both here and in FindHub, whereas SignalR also
        /// honours a HubName attribute.
        /// </summary>
        public IHubContext GetHubContext<T>() where T : Hub { return new HubContext { Clients = new HubClients(typeof(T).Name, null) }; }
    }

    // The clients of one hub as seen from one connection (caller), or from outside (caller null).
    class HubClients : IHubCallerConnectionContext<object>
    {
        readonly string hub, caller;
        public HubClients(string hub, string caller) { this.hub = hub; this.caller = caller; }
        public object All => new ClientProxy(hub, null, Connections.Ids(hub));
        public object Others => AllExcept(caller);
        public object Caller => new ClientProxy(hub, caller, new[] { caller });
        public object AllExcept(params string[] ids) => new ClientProxy(hub, null, Connections.Ids(hub, ids));
        public object Client(string id) => new ClientProxy(hub, null, new[] { id });
    }

    // Any method called on it is queued for each target; members set on it go to the caller's state.
    class ClientProxy : DynamicObject
    {
        readonly string hub, stateOf;
        readonly string[] targets;
        public ClientProxy(string hub, string stateOf, string[] targets) { this.hub = hub; this.stateOf = stateOf; this.targets = targets; }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        { Connections.Send(targets, hub, binder.Name, args); result = Task.FromResult(0); return true; }
        /// <summary>
        /// Reading a member of Clients.Caller fails here, since TryGetMember is not overridden,
        /// whereas SignalR answers the state the client sent. State set here reaches the page
        /// through poll, not with the reply to the hub call.
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            if (stateOf != null) Connections.SetState(stateOf, binder.Name, value);
            return stateOf != null; // only Clients.Caller holds state
        }
    }

    class Connection
    {
        public string Id, Hub;
        public DateTime Seen = DateTime.UtcNow;
        public readonly Dictionary<string, object> State = new Dictionary<string, object>();
        public readonly List<JToken> Messages = new List<JToken>();
    }

    static class Connections
    {
        static readonly object Lock = new object();
        static readonly Dictionary<string, Connection> all = new Dictionary<string, Connection>();
        static DateTime lastSweep = DateTime.UtcNow;
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
        static readonly JsonSerializer json = JsonSerializer.Create(Settings);

        public static Connection Add(string hub)
        {
            var c = new Connection { Id = Guid.NewGuid().ToString(), Hub = hub };
            lock (Lock) all[c.Id] = c;
            return c;
        }
        public static Connection Get(string id)
        {
            Connection c = null;
            lock (Lock) if (id != null && all.TryGetValue(id, out c)) c.Seen = DateTime.UtcNow;
            return c;
        }
        public static void Remove(string id) { lock (Lock) { all.Remove(id); Monitor.PulseAll(Lock); } }
        public static string[] Ids(string hub, params string[] except)
        { lock (Lock) return all.Values.Where(c => c.Hub == hub && !except.Contains(c.Id)).Select(c => c.Id).ToArray(); }
        public static void Send(string[] ids, string hub, string method, object[] args)
        {
            var msg = new JObject { { "hub", hub }, { "method", method },
                { "args", new JArray(args.Select(a => a == null ? JValue.CreateNull() : JToken.FromObject(a, json))) } };
            lock (Lock)
            {
                foreach (var id in ids) if (id != null && all.TryGetValue(id, out Connection c)) c.Messages.Add(msg);
                Monitor.PulseAll(Lock);
            }
        }
        public static void SetState(string id, string name, object value)
        { lock (Lock) if (all.TryGetValue(id, out Connection c)) c.State[name] = value; }
        // The caller's state and queued messages (waiting up to waitMs for one); empties the queue.
        public static object Take(Connection c, int waitMs)
        {
            var until = DateTime.UtcNow.AddMilliseconds(waitMs);
            lock (Lock)
            {
                TimeSpan left;
                while (c.Messages.Count == 0 && all.ContainsKey(c.Id) && (left = until - DateTime.UtcNow) > TimeSpan.Zero)
                    Monitor.Wait(Lock, left);
                var result = new { state = new Dictionary<string, object>(c.State), messages = c.Messages.ToArray() };
                c.Messages.Clear();
                c.Seen = DateTime.UtcNow;
                return result;
            }
        }
        // Forgets connections not heard from for 90 s (page gone without disconnecting); at most every 30 s.
        public static List<Connection> RemoveStale()
        {
            lock (Lock)
            {
                var now = DateTime.UtcNow;
                // Stale connections are swept only when some /signalr request arrives, unlike
                // SignalR, which checks on its own heartbeat timer.
                if (now - lastSweep < TimeSpan.FromSeconds(30)) return new List<Connection>();
                lastSweep = now;
                var stale = all.Values.Where(c => now - c.Seen > TimeSpan.FromSeconds(90)).ToList();
                foreach (var c in stale) all.Remove(c.Id);
                return stale;
            }
        }
    }

    // The host: answers /signalr/{connect,send,poll,disconnect} once MapSignalR() has run in the
    // startup class named by the appSetting "owin:appStartup".
    public class SignalRModule : IHttpModule
    {
        internal static bool Mapped;
        static bool started;
        static readonly object startLock = new object();
        static readonly ConcurrentDictionary<string, Type> hubs = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        class BadRequest : Exception { public BadRequest(string message) : base(message) { } }

        public void Init(HttpApplication app)
        {
            lock (startLock) if (!started) { RunStartup(); started = true; }
            // The hub's requests get their own handler, which reads the session (read-only, so a waiting poll holds up
            // no other request); it runs after the session is acquired, so Context.User is what the site set for it.
            app.PostResolveRequestCache += (s, e) => { if (Mapped && IsHubPath(app.Context)) app.Context.RemapHandler(new Handler()); };
        }
        class Handler : IHttpHandler, System.Web.SessionState.IReadOnlySessionState
        {
            public bool IsReusable => true;
            public void ProcessRequest(HttpContext ctx) => OnRequest(ctx);
        }
        static bool IsHubPath(HttpContext ctx) => (ctx.Request.AppRelativeCurrentExecutionFilePath ?? "").StartsWith("~/signalr/", StringComparison.OrdinalIgnoreCase);
        public void Dispose() { }
        class AppBuilder : global::Owin.IAppBuilder { }

        static void RunStartup()
        {
            // Only this appSetting is read, so without it no startup class runs, whereas the
            // Katana host also finds an OwinStartup attribute or a class named Startup.
            string name = ConfigurationManager.AppSettings["owin:appStartup"];
            if (string.IsNullOrEmpty(name)) return;
            Type type = Type.GetType(name) ?? AllTypes().FirstOrDefault(t => t.FullName == name);
            MethodInfo configure = type == null ? null : type.GetMethod("Configuration", new[] { typeof(global::Owin.IAppBuilder) });
            if (configure == null) throw new InvalidOperationException("owin:appStartup: no type " + name + " with Configuration(IAppBuilder).");
            configure.Invoke(configure.IsStatic ? null : Activator.CreateInstance(type), new object[] { new AppBuilder() });
        }

        static IEnumerable<Type> AllTypes()
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                catch (Exception) { continue; }
                foreach (var t in types) if (t != null) yield return t;
            }
        }
        static Type FindHub(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            return hubs.GetOrAdd(name, n => AllTypes().FirstOrDefault(t => !t.IsAbstract && t.IsSubclassOf(typeof(Hub))
                && string.Equals(t.Name, n, StringComparison.OrdinalIgnoreCase)));
        }

        static void OnRequest(HttpContext ctx)
        {
            string path = ctx.Request.AppRelativeCurrentExecutionFilePath;
            int status = 200;
            object body;
            try { body = Handle(ctx, path.Substring(10).TrimEnd('/').ToLowerInvariant()); }
            catch (BadRequest e) { status = 400; body = new { error = e.Message }; }
            catch (Exception e)
            {
                while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
                Console.Error.WriteLine("SignalR " + path + ": " + e);
                status = 500; body = new { error = "The hub method failed." };
            }
            var r = ctx.Response;
            r.StatusCode = status; r.ContentType = "application/json"; r.Cache.SetCacheability(HttpCacheability.NoCache);
            r.Write(JsonConvert.SerializeObject(body, Connections.Settings));
        }

        static object Handle(HttpContext ctx, string action)
        {
            var q = ctx.Request.QueryString;
            bool post = ctx.Request.HttpMethod == "POST";
            foreach (var c in Connections.RemoveStale())
                try { Run(FindHub(c.Hub), c.Id, null, h => h.OnDisconnected(false)); }
                catch (Exception e) { Console.Error.WriteLine("SignalR OnDisconnected: " + e); }
            if (action == "connect" && post)
            {
                Type type = FindHub(q["hub"]) ?? throw new BadRequest("Unknown hub '" + q["hub"] + "'.");
                var c = Connections.Add(type.Name);
                Run(type, c.Id, ctx.User, h => h.OnConnected());
                return new { connectionId = c.Id };
            }
            var conn = Connections.Get(q["connectionId"]) ?? throw new BadRequest("Unknown connection '" + q["connectionId"] + "'.");
            if (action == "send" && post) return new { result = Invoke(ctx, conn, q["hub"] ?? conn.Hub, q["method"]) };
            if (action == "poll" && !post) return Connections.Take(conn, 2000);
            if (action == "disconnect" && post)
            {
                try { Run(FindHub(conn.Hub), conn.Id, ctx.User, h => h.OnDisconnected(true)); }
                finally { Connections.Remove(conn.Id); }
                return new { };
            }
            throw new BadRequest("Unknown request " + ctx.Request.HttpMethod + " /signalr/" + action + ".");
        }

        static object Invoke(HttpContext ctx, Connection conn, string hubName, string method)
        {
            Type type = FindHub(hubName) ?? throw new BadRequest("Unknown hub '" + hubName + "'.");
            JArray args;
            try
            {
                string text = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                args = string.IsNullOrWhiteSpace(text) ? new JArray() : JArray.Parse(text);
            }
            catch (JsonException) { throw new BadRequest("The body must be a JSON array of arguments."); }
            MethodInfo m = type.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(x => !x.IsSpecialName
                && x.GetBaseDefinition().DeclaringType.IsSubclassOf(typeof(Hub)) && x.GetParameters().Length == args.Count
                && string.Equals(x.Name, method, StringComparison.OrdinalIgnoreCase))
                ?? throw new BadRequest("Hub " + type.Name + " has no method '" + method + "' taking " + args.Count + " arguments.");
            var ps = m.GetParameters();
            var values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                try { values[i] = args[i].ToObject(ps[i].ParameterType); }
                catch (Exception) { throw new BadRequest("Argument " + (i + 1) + " of " + m.Name + " is not a " + ps[i].ParameterType.Name + "."); }
            }
            object result = Run(type, conn.Id, ctx.User, h => m.Invoke(h, values));
            if (result is Task) result = m.ReturnType.IsGenericType ? m.ReturnType.GetProperty("Result").GetValue(result) : null;
            return result;
        }

        // A new hub instance for this connection runs call; a returned task is waited for.
        static object Run(Type type, string connectionId, IPrincipal user, Func<Hub, object> call)
        {
            var hub = (Hub)Activator.CreateInstance(type);
            hub.Context = new HubCallerContext(connectionId, user);
            hub.Clients = new HubClients(type.Name, connectionId);
            object result = call(hub);
            (result as Task)?.Wait();
            return result;
        }
    }
}
