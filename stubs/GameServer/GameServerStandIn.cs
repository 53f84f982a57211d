// Stand-in for the game's server: an ASP.NET Core program on 127.0.0.1 answering by path (whatever the Host,
// so the game reaches it through a proxy setting): <Method>.php -> ServerState, /cfgs/uploads/<file>[.sha]
// -> the bundled configs, /configs/Revision.txt (or /configs/) -> the configs' revision meta page and
// /configs/<file> -> the configs beside it, country.php -> the region look-up.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ServerStandIn
{
    public class GameServerStandIn : IDisposable
    {
        public ServerState state = new ServerState();
        public string configsFolder; // Assets/Resources/Configs
        public string url { get; private set; }
        WebApplication _app;

        public static void Main(string[] args)
        {
            var server = new GameServerStandIn();
            server.Build(args, true);
            server._app.Run();
        }

        /// <summary>Starts in this process on 127.0.0.1 (port 0: a free one); Dispose stops it.</summary>
        public static GameServerStandIn Start(int port = 0)
        {
            var server = new GameServerStandIn();
            server.Build(new[] { "--urls", "http://127.0.0.1:" + port }, false);
            server._app.StartAsync().GetAwaiter().GetResult();
            server.url = server._app.Services.GetService<Microsoft.AspNetCore.Hosting.Server.IServer>()
                .Features.Get<IServerAddressesFeature>().Addresses.First();
            return server;
        }

        public void Dispose()
        {
            _app.StopAsync().GetAwaiter().GetResult();
            _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        void Build(string[] args, bool log)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (!log)
                builder.Logging.ClearProviders();
            if (builder.Configuration["urls"] == null)
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            configsFolder = Path.Combine(FindAssets(), "Resources", "Configs");
            _app = builder.Build();
            _app.Run(Answer);
        }

        async Task Answer(HttpContext context)
        {
            var path = context.Request.Path.Value ?? string.Empty;
            var name = path.Substring(path.LastIndexOf('/') + 1);
            if (path.StartsWith("/configs/") && (name == "" || name == "Revision.txt"))
            {
                await context.Response.WriteAsync(string.Format(CultureInfo.InvariantCulture, "Revision:{0}\nMinVersion:{1}\n", state.configsRevision, state.minAppVersion));
                return;
            }
            if (path.StartsWith("/cfgs/uploads/") || path.StartsWith("/configs/"))
            {
                var sha = name.EndsWith(".sha");
                var file = Path.Combine(configsFolder, sha ? name.Substring(0, name.Length - 4) : name);
                if (name.Contains("..") || !File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                var bytes = File.ReadAllBytes(file);
                if (sha)
                    await context.Response.WriteAsync(Convert.ToHexString(SHA1.HashData(bytes)).ToLowerInvariant());
                else
                    await context.Response.Body.WriteAsync(bytes);
                return;
            }
            if (name == "country.php")
            {
                // the country of the asking machine; a local one has no country, for which the look-up answers XX
                var language = context.Request.Headers.AcceptLanguage.ToString();
                var dash = language.IndexOf('-');
                await context.Response.WriteAsync(dash > 0 && language.Length >= dash + 3 ? language.Substring(dash + 1, 2).ToUpperInvariant() : "XX");
                return;
            }
            if (!name.EndsWith(".php"))
            {
                context.Response.StatusCode = 404;
                return;
            }
            var form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : FormCollection.Empty;
            var answer = state.Handle(name.Substring(0, name.Length - 4), key => form.ContainsKey(key) ? form[key].ToString() : null);
            context.Response.ContentType = "text/xml; charset=utf-8";
            await context.Response.WriteAsync(answer.ToString());
        }

        static string FindAssets()
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, "Assets", "Resources")))
                        return Path.Combine(dir.FullName, "Assets");
            return "Assets";
        }
    }
}
