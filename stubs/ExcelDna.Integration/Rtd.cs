// Stand-in for Excel's RTD server interfaces (as Excel-DNA declares them in ExcelDna.Integration.Rtd) and for Excel's handling of RTD topics.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ExcelDna.Integration.Rtd
{
    /// <summary>An RTD server as Excel drives it: started once, topics connected by id, values fetched after UpdateNotify.</summary>
    public interface IRtdServer
    {
        int ServerStart(IRTDUpdateEvent CallbackObject);
        object ConnectData(int TopicID, ref Array Strings, ref bool GetNewValues);
        Array RefreshData(ref int TopicCount);
        void DisconnectData(int TopicID);
        void ServerTerminate();
    }

    /// <summary>Excel's callback handed to ServerStart: UpdateNotify tells Excel that new values wait in RefreshData.</summary>
    public interface IRTDUpdateEvent
    {
        void UpdateNotify();
    }
}

namespace ExcelDna.Integration
{
    using ExcelDna.Integration.Rtd;

    /// <summary>What Excel does for =RTD(): one server per ProgId, one topic per distinct string list, shared by the cells that use it.</summary>
    internal static class RtdTopics
    {
        private class Server : IRTDUpdateEvent
        {
            public IRtdServer Instance;
            public volatile bool Notified;
            public void UpdateNotify() { Notified = true; }
        }

        private class Topic
        {
            public int Id;
            public Server Server;
            public object Value;
            public readonly HashSet<ExcelReference> Cells = new HashSet<ExcelReference>();
        }

        private static readonly object Sync = new object();
        private static readonly Dictionary<string, Server> Servers = new Dictionary<string, Server>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Topic> Topics = new Dictionary<string, Topic>();
        private static int _lastTopicId;

        internal static object Get(string progId, string server, string[] strings)
        {
            var caller = ExcelHostBridge.Caller();
            var key = progId + "\u0001" + server + "\u0001" + string.Join("\u0001", strings);
            Topic topic;
            lock (Sync)
            {
                if (!Topics.TryGetValue(key, out topic))
                {
                    var srv = GetServer(progId);
                    if (srv == null)
                        return ExcelError.ExcelErrorNA;
                    topic = new Topic { Id = ++_lastTopicId, Server = srv };
                    Array topicStrings = strings.Cast<object>().ToArray();
                    var getNewValues = true;
                    topic.Value = ToExcel(srv.Instance.ConnectData(topic.Id, ref topicStrings, ref getNewValues));
                    Topics[key] = topic;
                }
                if (caller != null)
                    topic.Cells.Add(caller);
                return topic.Value;
            }
        }

        private static Server GetServer(string progId)
        {
            Server srv;
            if (Servers.TryGetValue(progId, out srv))
                return srv;
            var type = FindProgId(progId);
            if (type == null)
                return null;
            srv = new Server { Instance = (IRtdServer)Activator.CreateInstance(type) };
            Servers[progId] = srv;
            srv.Instance.ServerStart(srv);
            return srv;
        }

        /// <summary>The class of the loaded assemblies that carries [ProgId(progId)].</summary>
        private static Type FindProgId(string progId)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                    continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                {
                    try
                    {
                        var attr = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute), false);
                        if (attr != null && string.Equals(attr.Value, progId, StringComparison.OrdinalIgnoreCase))
                            return type;
                    }
                    catch (Exception) { }
                }
            }
            return null;
        }

        /// <summary>After UpdateNotify: fetches the new values and gives the cells that show them.</summary>
        internal static List<ExcelReference> Refresh()
        {
            var cells = new List<ExcelReference>();
            lock (Sync)
            {
                foreach (var srv in Servers.Values.Where(s => s.Notified).ToList())
                {
                    srv.Notified = false;
                    var count = 0;
                    var data = srv.Instance.RefreshData(ref count);
                    for (var i = 0; i < count; i++)
                    {
                        var id = Convert.ToInt32(data.GetValue(0, i));
                        var topic = Topics.Values.FirstOrDefault(t => t.Server == srv && t.Id == id);
                        if (topic == null)
                            continue;
                        topic.Value = ToExcel(data.GetValue(1, i));
                        cells.AddRange(topic.Cells);
                    }
                }
            }
            return cells;
        }

        /// <summary>Before a cell is calculated again it no longer uses its topics; after it, topics no cell uses are disconnected.</summary>
        internal static void Release(ExcelReference cell)
        {
            lock (Sync)
                foreach (var topic in Topics.Values)
                    topic.Cells.Remove(cell);
        }

        internal static void DisconnectUnused()
        {
            lock (Sync)
            {
                foreach (var pair in Topics.Where(p => p.Value.Cells.Count == 0).ToList())
                {
                    Topics.Remove(pair.Key);
                    pair.Value.Server.Instance.DisconnectData(pair.Value.Id);
                }
            }
        }

        internal static void TerminateAll()
        {
            lock (Sync)
                foreach (var srv in Servers.Values.ToList())
                    Terminate(srv);
        }

        private static void Terminate(Server srv)
        {
            lock (Sync)
            {
                foreach (var pair in Topics.Where(p => p.Value.Server == srv).ToList())
                {
                    Topics.Remove(pair.Key);
                    srv.Instance.DisconnectData(pair.Value.Id);
                }
                foreach (var pair in Servers.Where(p => p.Value == srv).ToList())
                    Servers.Remove(pair.Key);
                srv.Instance.ServerTerminate();
            }
        }

        /// <summary>Numbers come back as double and dates as Excel date numbers, as Excel stores them.</summary>
        internal static object ToExcel(object value)
        {
            if (value is DateTime)
                return ((DateTime)value).ToOADate();
            if (value is decimal || value is int || value is long || value is short || value is float || value is byte)
                return Convert.ToDouble(value);
            return value ?? ExcelEmpty.Value;
        }
    }
}
