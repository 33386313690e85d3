using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using MIMICShared.ViewModel;
using NetOffice.ExcelApi;

namespace CommodityAddIn.Tests
{
    /// <summary>Set-up shared by the test classes: a local web server, temporary folders, environment variables.</summary>
    internal static class TestSupport
    {
        /// <summary>
        /// A web server on this machine answering every request with reply(raw URL, body), status 500 when reply
        /// gives null or a service-error; it keeps the raw URLs asked, each request also as "METHOD URL body" in
        /// Calls, and stops when disposed.
        /// </summary>
        internal sealed class Server : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly string Host = "http://127.0.0.1:" + FreePort();
            public readonly List<string> Requests = new List<string>();
            public readonly List<string> Calls = new List<string>();

            public Server(Func<string, string, string> reply)
            {
                listener.Prefixes.Add(Host + "/");
                listener.Start();
                new Thread(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = listener.GetContext(); } catch (Exception) { return; }
                        string url = context.Request.RawUrl, sent = new StreamReader(context.Request.InputStream).ReadToEnd();
                        lock (Requests) Requests.Add(url);
                        lock (Calls) Calls.Add(context.Request.HttpMethod + " " + url + " " + sent);
                        string text = reply(url, sent);
                        try
                        {
                            context.Response.StatusCode = text == null || text.StartsWith("<service-error") ? 500 : 200;
                            byte[] body = Encoding.UTF8.GetBytes(text ?? "failure");
                            context.Response.ContentType = "text/xml";
                            context.Response.OutputStream.Write(body, 0, body.Length);
                            context.Response.Close();
                        }
                        catch (Exception) { }   // the caller no longer waits for this answer
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => listener.Close();
        }

        internal static Server StartServer(Func<string, string> reply) => new Server((url, body) => reply(url));

        internal static Server StartServer(Func<string, string, string> reply) => new Server(reply);

        /// <summary>A port of this machine that nothing listens on.</summary>
        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Adds the host as the selected server, logged in as ann.</summary>
        internal static ServerSettingViewModel AddServer(ServerSettingViewModel settings, string host)
        {
            settings.Add(host, "test", false);
            settings.UserName = "ann";
            settings.Password = "pw";
            return settings;
        }

        /// <summary>A new workbook whose B2 holds the formula; gives B2.</summary>
        internal static Range FormulaCell(Application app, string formula)
        {
            var cell = ((Worksheet)app.Workbooks.Add().ActiveSheet).Range("B2");
            cell.Formula = formula;
            return cell;
        }

        /// <summary>The value of the owner's private instance field.</summary>
        internal static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        /// <summary>A new empty folder in the temporary folder, its name starting with the given one.</summary>
        internal static string NewTempFolder(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Sets the environment variable until the result is disposed, which puts the old value back.</summary>
        internal static IDisposable SetEnvironment(string name, string value)
        {
            string old = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
            return new Undo(() => Environment.SetEnvironmentVariable(name, old));
        }

        internal sealed class Undo : IDisposable
        {
            private readonly Action undo;
            public Undo(Action undo) { this.undo = undo; }
            public void Dispose() => undo();
        }
    }
}
