// Stand-in for Thunderstore's package API and downloads and for the MelonLoader 0.5.4 release download.
// Serves http://127.0.0.1:<port>/ from a folder that holds a folder per package version, named Namespace-Name-Version,
// with the package's files and its manifest.json (dependencies, community, is_deprecated). It reads the folder on each request.
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;

namespace Thunderstore
{
    public static class Server
    {
        // Usage: Thunderstore.exe <packages folder>; prints the address it serves.
        public static void Main(string[] args)
        {
            Console.WriteLine(Start(args[0]).Prefixes.Single());
            Thread.Sleep(Timeout.Infinite);
        }

        // Serves the packages folder on a free loopback port until the listener is stopped.
        public static HttpListener Start(string packages)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var root = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(root);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = listener.GetContext();
                        try
                        {
                            Answer(context, packages, root);
                        }
                        catch (Exception ex)
                        {
                            Console.Error.WriteLine(ex);
                            context.Response.StatusCode = 500;
                        }
                        context.Response.Close();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context, string packages, string root)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            if (path.Length == 5 && path[0] == "api")
            {
                // api/experimental/package/{namespace}/{name}/
                var latest = Directory.GetDirectories(packages, $"{path[3]}-{path[4]}-*").OrderBy(folder => Version.Parse(folder.Split('-').Last())).LastOrDefault();
                if (latest != null)
                {
                    var manifest = JObject.Parse(File.ReadAllText(Path.Combine(latest, "manifest.json")));
                    var version = latest.Split('-').Last();
                    // The real Thunderstore package response carries many more fields, such as the
                    // package's name and owner; this stub fills only the few listed here.
                    var package = new JObject
                    {
                        ["latest"] = new JObject
                        {
                            ["full_name"] = Path.GetFileName(latest),
                            ["version_number"] = version,
                            ["dependencies"] = manifest["dependencies"],
                            ["download_url"] = $"{root}package/download/{path[3]}/{path[4]}/{version}/",
                        },
                        ["is_deprecated"] = manifest["is_deprecated"],
                        ["community_listings"] = new JArray(new JObject { ["community"] = manifest["community"] }),
                    };
                    Send(context, "application/json", stream =>
                    {
                        using var writer = new StreamWriter(stream);
                        writer.Write(package);
                    });
                    return;
                }
            }
            else if (path.Length == 5 && path[1] == "download" && Directory.Exists(Path.Combine(packages, $"{path[2]}-{path[3]}-{path[4]}")))
            {
                // package/download/{namespace}/{name}/{version}/
                var folder = Path.Combine(packages, $"{path[2]}-{path[3]}-{path[4]}");
                Send(context, "application/zip", stream =>
                {
                    using var zip = new ZipArchive(stream, ZipArchiveMode.Create);
                    foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        zip.CreateEntryFromFile(file, file.Substring(folder.Length + 1).Replace('\\', '/'));
                    }
                });
                return;
            }
            else if (path.Last() == "MelonLoader.x64.zip")
            {
                // The loader's stand-in, built beside this server, and the proxy DLL that loads it into the game.
                Send(context, "application/zip", stream =>
                {
                    using var zip = new ZipArchive(stream, ZipArchiveMode.Create);
                    zip.CreateEntryFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MelonLoader.dll"), "MelonLoader/MelonLoader.dll");
                    // Unlike the real MelonLoader release, whose version.dll is a loadable proxy
                    // library, this entry holds only a short text.
                    using var proxy = new StreamWriter(zip.CreateEntry("version.dll").Open());
                    proxy.Write("Stand-in for MelonLoader's proxy DLL");
                });
                return;
            }
            context.Response.StatusCode = 404;
        }

        private static void Send(HttpListenerContext context, string type, Action<Stream> write)
        {
            var body = new MemoryStream();
            write(body);
            var bytes = body.ToArray();
            context.Response.ContentType = type;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
