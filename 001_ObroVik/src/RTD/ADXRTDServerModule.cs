// Written for this project in place of the missing Add-in Express RTD server core (renamed ObroVik): the module Excel drives as an RTD server.
namespace ObroVik.RTD {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	using System.Threading;
	using Microsoft.Win32;
	using ExcelDna.Integration.Rtd;

	/// <summary>
	/// Handler of a topic's refresh: returns the value the topic's cells show.
	/// </summary>
	public delegate object ADXRefreshData_EventHandler(object sender);

	#region ADXRTDServerModule
	/// <summary>
	/// Base of an RTD server. The topics placed in the container returned by GetContainer are
	/// templates: a template whose strings are "*" matches any string in that place. Each topic
	/// Excel connects gets its own clone of the matching template, which carries Excel's strings
	/// and topic id. Every Interval milliseconds the module tells Excel that new values wait;
	/// Excel then calls RefreshData, which raises each connected topic's RefreshData event.
	/// </summary>
	[ComVisible(true)]
	public class ADXRTDServerModule : Component, IRtdServer {
		private static ADXRTDServerModule currentInstance;
		private readonly object sync = new object();
		private Timer timer;
		private IRTDUpdateEvent callback;
		private int interval = 2000;

		/// <summary>Raised when Excel starts the server, before the first topic is connected.</summary>
		public event EventHandler RTDInitialize;

		public ADXRTDServerModule() {
			currentInstance = this;
		}

		/// <summary>The module Excel started last.</summary>
		public static ADXRTDServerModule CurrentInstance {
			get { return currentInstance; }
		}

		/// <summary>Milliseconds between two notices to Excel that new values wait; 0 or less stops them.</summary>
		public int Interval {
			get { return this.interval; }
			set {
				this.interval = value;
				lock (this.sync) {
					if (this.timer != null) {
						this.timer.Change(value > 0 ? value : Timeout.Infinite, value > 0 ? value : Timeout.Infinite);
					}
				}
			}
		}

		/// <summary>The container holding the template topics.</summary>
		public virtual IContainer GetContainer() {
			return null;
		}

		#region IRtdServer
		public int ServerStart(IRTDUpdateEvent CallbackObject) {
			currentInstance = this;
			this.callback = CallbackObject;
			if (this.RTDInitialize != null) {
				this.RTDInitialize(this, EventArgs.Empty);
			}
			lock (this.sync) {
				int period = this.interval > 0 ? this.interval : Timeout.Infinite;
				this.timer = new Timer(this.TimerTick, null, period, period);
			}
			return 1;
		}

		/// <summary>
		/// Connects a clone of the first template whose strings match Excel's. The cell shows the
		/// template's default value until the next refresh; "Unrecognized" when no template matches.
		/// </summary>
		public object ConnectData(int TopicID, ref Array Strings, ref bool GetNewValues) {
			ADXRTDTopic template = this.FindTemplate(Strings);
			if (template == null) {
				return "Unrecognized";
			}
			ADXRTDTopic topic = (ADXRTDTopic)template.Clone();
			for (int i = 0; i < 28; i++) {
				topic[i] = StringAt(Strings, i);
			}
			topic.InternalTopicID = TopicID;
			lock (ADXTopicCollection.TopicsID) {
				template.NestedTopics.Add(topic);
				ADXTopicCollection.TopicsID[TopicID] = topic;
			}
			topic.DoConnect();
			if (!(topic.UseStoredValue && !GetNewValues)) {
				GetNewValues = true;
			}
			return topic.DefaultValue;
		}

		/// <summary>
		/// Returns a 2 x N array: topic ids in row 0, values in row 1. A topic that checks its old
		/// value is left out while its value is unchanged; disabled topics are left out.
		/// </summary>
		public Array RefreshData(ref int TopicCount) {
			List<ADXRTDTopic> topics;
			lock (ADXTopicCollection.TopicsID) {
				topics = new List<ADXRTDTopic>();
				foreach (ADXRTDTopic topic in ADXTopicCollection.TopicsID.Values) {
					topics.Add(topic);
				}
			}
			List<int> ids = new List<int>();
			List<object> values = new List<object>();
			foreach (ADXRTDTopic topic in topics) {
				if (!topic.Enabled) {
					continue;
				}
				object val;
				try {
					val = topic.DoRefreshData();
				}
				catch (Exception ex) {
					val = ex.Message;
				}
				if (!topic.CheckOldValue || topic.IsValueChanged) {
					ids.Add(topic.TopicID);
					values.Add(val);
				}
			}
			object[,] result = new object[2, ids.Count];
			for (int i = 0; i < ids.Count; i++) {
				result[0, i] = ids[i];
				result[1, i] = values[i];
			}
			TopicCount = ids.Count;
			return result;
		}

		public void DisconnectData(int TopicID) {
			ADXRTDTopic topic;
			lock (ADXTopicCollection.TopicsID) {
				topic = ADXTopicCollection.TopicsID[TopicID] as ADXRTDTopic;
				if (topic == null) {
					return;
				}
				ADXTopicCollection.TopicsID.Remove(TopicID);
				foreach (ADXRTDTopic template in this.Templates()) {
					template.NestedTopics.Remove(topic);
				}
			}
			topic.DoDisconnect();
			topic.Dispose();
		}

		public int Heartbeat() {
			return 1;
		}

		/// <summary>
		/// Stops the timer, disconnects the topics still connected and disposes the container, so
		/// the templates raise their Disposed events.
		/// </summary>
		public void ServerTerminate() {
			lock (this.sync) {
				if (this.timer != null) {
					this.timer.Dispose();
					this.timer = null;
				}
			}
			List<int> ids = new List<int>();
			lock (ADXTopicCollection.TopicsID) {
				foreach (ADXRTDTopic topic in ADXTopicCollection.TopicsID.Values) {
					if (this.IsOwnTopic(topic)) {
						ids.Add(topic.TopicID);
					}
				}
			}
			foreach (int id in ids) {
				this.DisconnectData(id);
			}
			IContainer container = this.GetContainer();
			if (container != null) {
				container.Dispose();
			}
			this.callback = null;
			if (currentInstance == this) {
				currentInstance = null;
			}
		}
		#endregion

		private void TimerTick(object state) {
			IRTDUpdateEvent cb = this.callback;
			if (cb == null) {
				return;
			}
			bool any = false;
			lock (ADXTopicCollection.TopicsID) {
				foreach (ADXRTDTopic topic in ADXTopicCollection.TopicsID.Values) {
					if (this.IsOwnTopic(topic)) {
						any = true;
						break;
					}
				}
			}
			if (any) {
				cb.UpdateNotify();
			}
		}

		private IEnumerable<ADXRTDTopic> Templates() {
			IContainer container = this.GetContainer();
			if (container == null) {
				yield break;
			}
			foreach (IComponent component in container.Components) {
				ADXRTDTopic topic = component as ADXRTDTopic;
				if (topic != null) {
					yield return topic;
				}
			}
		}

		private bool IsOwnTopic(ADXRTDTopic topic) {
			foreach (ADXRTDTopic template in this.Templates()) {
				if (template.NestedTopics.Contains(topic)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>Excel's i-th string; empty past the end.</summary>
		private static string StringAt(Array strings, int i) {
			return strings != null && i < strings.Length ? Convert.ToString(strings.GetValue(strings.GetLowerBound(0) + i)) : string.Empty;
		}

		/// <summary>Each of the 28 strings must equal Excel's, ignoring case, or be "*".</summary>
		private ADXRTDTopic FindTemplate(Array strings) {
			foreach (ADXRTDTopic template in this.Templates()) {
				bool match = true;
				for (int i = 0; i < 28 && match; i++) {
					string s = StringAt(strings, i);
					match = template[i] == "*" || string.Equals(template[i], s, StringComparison.OrdinalIgnoreCase);
				}
				if (match) {
					return template;
				}
			}
			return null;
		}

		#region Registration
		/// <summary>
		/// Registers the type as the COM class of its ProgId: ProgId\CLSID and CLSID\{guid} with
		/// the .NET loader, under the classes root that ObroVik.Projects.Common.Utilities targets.
		/// </summary>
		public static void ADXRTDServerRegister(Type t) {
			string progId = GetProgId(t);
			string clsid = t.GUID.ToString("B").ToUpperInvariant();
			using (RegistryKey root = ObroVik.Projects.Common.Utilities.Instance.OpenClassesRoot()) {
				using (RegistryKey key = root.CreateSubKey(progId)) {
					key.SetValue(string.Empty, t.FullName);
					using (RegistryKey sub = key.CreateSubKey("CLSID")) {
						sub.SetValue(string.Empty, clsid);
					}
				}
				using (RegistryKey key = root.CreateSubKey(@"CLSID\" + clsid)) {
					key.SetValue(string.Empty, t.FullName);
					using (RegistryKey sub = key.CreateSubKey("ProgId")) {
						sub.SetValue(string.Empty, progId);
					}
					using (RegistryKey sub = key.CreateSubKey("InprocServer32")) {
						sub.SetValue(string.Empty, "mscoree.dll");
						sub.SetValue("ThreadingModel", "Both");
						sub.SetValue("Class", t.FullName);
						sub.SetValue("Assembly", t.Assembly.FullName);
						sub.SetValue("RuntimeVersion", t.Assembly.ImageRuntimeVersion);
						sub.SetValue("CodeBase", t.Assembly.CodeBase);
					}
				}
			}
		}

		public static void ADXRTDServerUnregister(Type t) {
			string clsid = t.GUID.ToString("B").ToUpperInvariant();
			using (RegistryKey root = ObroVik.Projects.Common.Utilities.Instance.OpenClassesRoot()) {
				root.DeleteSubKeyTree(GetProgId(t), false);
				root.DeleteSubKeyTree(@"CLSID\" + clsid, false);
			}
		}

		private static string GetProgId(Type t) {
			ProgIdAttribute attr = (ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute), false);
			return attr != null ? attr.Value : t.FullName;
		}
		#endregion
	}
	#endregion

	#region ADXExceptionManager
	public static class ADXExceptionManager {
		/// <summary>The exception and each inner exception: type, message and stack trace.</summary>
		public static string ExceptionToString(Exception ex) {
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			for (Exception e = ex; e != null; e = e.InnerException) {
				if (text.Length > 0) {
					text.AppendLine("Inner exception:");
				}
				text.AppendLine(e.GetType().FullName + ": " + e.Message);
				if (e.StackTrace != null) {
					text.AppendLine(e.StackTrace);
				}
			}
			return text.ToString();
		}
	}
	#endregion
}
