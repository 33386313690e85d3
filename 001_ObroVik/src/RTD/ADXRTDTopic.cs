/*
 * Represents one real-time data topic as a designer component holding 28 string slots, whose
 * concatenation is exposed as Text. Every instance adds itself to the static
 * ADXTopicCollection.Topics list when constructed, and removes itself and its nested topics when
 * disposed. DoConnect caches Text and raises Connect. DoRefreshData asks the RefreshData handler
 * for a value and records whether it differs from the last one. DoDisconnect clears the cached
 * Text and raises Disconnect.
 */
namespace ObroVik.RTD {
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	#region ADXRTDTopic
	[ 
	DesignTimeVisible(true),
	ToolboxItem(false),
	ToolboxBitmap(typeof(ADXRTDTopic), "RTDTopic.bmp"),
	Designer("ObroVik.Design.ADXRTDTopicDesigner, ObroVik.Design.2005"),
	ComVisible(false)
	]
	public sealed class ADXRTDTopic : Component, ICloneable {
		#region Public Events
		[Description("This event fires on refreshing data of the RTD topic.")]
		public event ADXRefreshData_EventHandler RefreshData;
		[Description("This event fires before the RTD topic is disconnected.")]
		public event EventHandler Disconnect;
		[Description("This event fires after the RTD topic is connected.")]
		public event EventHandler Connect;
		#endregion

		#region Private Properties
		private System.ComponentModel.Container components;
		/// <summary>
		/// Keys are the ints 0 to 27. Text and DoConnect look slots up by key i from 0 to Count-1,
		/// which relies on the keys being exactly that range.
		/// </summary>
		private SortedList strings;
		private bool enabled = true;
		private bool useStoredValue = false;
		private string defaultValue = "";
		/// <summary>
		/// Stays -1 until InternalTopicID assigns a value; TopicID exposes it read-only.
		/// </summary>
		private int topicID = -1;
		private string tag = "";
		/// <summary>
		/// Cached concatenation of all slots, returned by Text; string.Empty means it has not been
		/// built yet.
		/// </summary>
		private string fullString = string.Empty;
		private ArrayList nestedTopics;
		/// <summary>
		/// Result of the previous RefreshData call, which DoRefreshData compares against the next
		/// one. valueChanged holds the outcome and can also be overwritten through IsValueChanged.
		/// </summary>
		private object oldValue = null;
		private bool valueChanged = false;
		private bool checkOldValue = false;
		#endregion

		/// <summary>
		/// Adds the topic to the designer container and, through InitializeComponent, to the shared
		/// Topics list.
		/// </summary>
		public ADXRTDTopic(System.ComponentModel.IContainer container) {
			container.Add(this);
			this.InitializeComponent();
		}

		public ADXRTDTopic() {
			this.InitializeComponent();
		}

		#region Component Designer generated code
		/// <summary>
		/// Only on explicit disposal: removes this topic from the shared Topics list if present,
		/// then disposes each nested topic. Each nested topic removes itself from Topics in the
		/// same way. Finally it empties the nested list and the string slots.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing == true) {
				int index = ADXTopicCollection.Topics.IndexOf(this);
				if (index >= 0) {
					ADXTopicCollection.Topics.RemoveAt(index);
				}

				for(int i=0; i<this.nestedTopics.Count; i++) {
					(this.nestedTopics[i] as ADXRTDTopic).Dispose();
				}
				this.nestedTopics.Clear();

				this.strings.Clear();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The new topic registers itself in Topics like any other instance. It copies the tag,
		/// TopicID, flags, default value and all 28 slots. The event delegates are copied too, so
		/// both topics share the same handlers. The cached Text, the last refreshed value and the
		/// nested topics are not copied.
		/// </summary>
		public object Clone() {
			ADXRTDTopic topic = new ADXRTDTopic();
			topic.Tag = this.Tag;
			topic.InternalTopicID = this.TopicID;
			topic.Enabled = this.Enabled;
			topic.UseStoredValue = this.UseStoredValue;
			topic.DefaultValue = this.DefaultValue;
			topic.RefreshData = this.RefreshData;
			topic.Disconnect = this.Disconnect;
			topic.Connect = this.Connect;
			topic.CheckOldValue = this.CheckOldValue;
			for(int i=0; i<28; i++) {
				topic[i] = this[i];
			}
			return topic;
		}

		/// <summary>
		/// Fills keys 0 to 27 with empty strings so every slot holds a string and strings.Count is
		/// 28, then appends this topic to ADXTopicCollection.Topics. Both constructors call this,
		/// so every instance is listed there until disposed.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.strings = new SortedList();
			for(int i=0; i<28; i++) {
				this.strings[i] = string.Empty;
			}
			this.nestedTopics = new ArrayList();
			ADXTopicCollection.Topics.Add(this);
		}
		#endregion

		#region Public Properties
		[
		Description("Enables or disables the RTD topic."),
		DefaultValue(true),
		Browsable(true)
		]
		public bool Enabled
		{
			set { this.enabled = value; }
			get { return this.enabled; }
		}

		[
		Description("Specifies the default value of the RTD topic."),
		DefaultValue(""),
		Browsable(true)
		]
		public string DefaultValue
		{
			set { this.defaultValue = value; }
			get { return this.defaultValue; }
		}

		[
		Description("If false, the RTD topic returns the default value when Excel starts." +
		" If true, the RTD topic returns the last value shown in the previous session."),
		DefaultValue(false),
		Browsable(true)]
		public bool UseStoredValue
		{
			set { this.useStoredValue = value; }
			get { return this.useStoredValue; }
		}

		[
		Description("Add-in Express uses this property to decide if the" +
		" cell contents should be refreshed when the new topic value is equal to the currently displayed one."),
		DefaultValue(false),
		Browsable(true)]
		public bool CheckOldValue
		{
			set { this.checkOldValue = value; }
			get { return this.checkOldValue; }
		}

		[
		Browsable(false)
		]
		public int TopicID
		{
			get { return this.topicID; }
		}

		/// <summary>
		/// Write-only internal setter; Clone uses it to give the copy the same TopicID.
		/// </summary>
		internal int InternalTopicID
		{
			set { this.topicID = value; }
		}

		internal object OldValue {
			get { return this.oldValue; }
		}

		[
		Browsable(true),
		DefaultValue("Returns or sets a custom string value associated with the component.")]
		public string Tag
		{
			set { this.tag = value; }
			get { return this.tag; }
		}

		[
		Browsable(false)
		]
		public string Text
		{
			// Built from the slots in key order on first read and cached until DoConnect or
			// DoDisconnect resets it, so later slot edits do not appear before then. Example:
			// String01 "A", String02 "B" and the rest empty give "AB". If every slot is empty the
			// cache stays empty, and the concatenation is redone on each read.
			get
			{ 
				if (this.fullString == string.Empty) {
					for(int i=0; i<this.strings.Count; i++) {
						this.fullString += this.strings[i];
					}
				}
				return (fullString);
			}
		}

		[
		Browsable(false)
		]
		public string this[int index] {
			// Accepts 0 to 27, the keys created in InitializeComponent, and throws a plain
			// Exception otherwise. Null is stored as string.Empty, so each slot keeps a string for
			// the getter's cast.
			set {
				if (index < 0 || index > 27) {
					throw new Exception(string.Format("List index out of bounds ({0}).", index));
				}
				else if (value == null) {
					this.strings[index] = string.Empty;
				}
				else {
					this.strings[index] = value;
				}
			}
			get {
				if (index < 0 || index > 27) {
					throw new Exception(string.Format("List index out of bounds ({0}).", index));
				}
				else
					return (string)this.strings[index];
			}
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String01 {
			set {
				if (value == null) {
					this.strings[0] = string.Empty;
				}
				else {
					this.strings[0] = value;
				}
			}
			get { return (string)this.strings[0]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String02 {
			set {
				if (value == null) {
					this.strings[1] = string.Empty;
				}
				else {
					this.strings[1] = value;
				}
			}
			get { return (string)this.strings[1]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String03 {
			set {
				if (value == null) {
					this.strings[2] = string.Empty;
				}
				else {
					this.strings[2] = value;
				}
			}
			get { return (string)this.strings[2]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String04 {
			set {
				if (value == null) {
					this.strings[3] = string.Empty;
				}
				else {
					this.strings[3] = value;
				}
			}
			get { return (string)this.strings[3]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String05 {
			set {
				if (value == null) {
					this.strings[4] = string.Empty;
				}
				else {
					this.strings[4] = value;
				}
			}
			get { return (string)this.strings[4]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String06 {
			set {
				if (value == null) {
					this.strings[5] = string.Empty;
				}
				else {
					this.strings[5] = value;
				}
			}
			get { return (string)this.strings[5]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String07 {
			set {
				if (value == null) {
					this.strings[6] = string.Empty;
				}
				else {
					this.strings[6] = value;
				}
			}
			get { return (string)this.strings[6]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String08 {
			set {
				if (value == null) {
					this.strings[7] = string.Empty;
				}
				else {
					this.strings[7] = value;
				}
			}
			get { return (string)this.strings[7]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String09 {
			set {
				if (value == null) {
					this.strings[8] = string.Empty;
				}
				else {
					this.strings[8] = value;
				}
			}
			get { return (string)this.strings[8]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String10 {
			set {
				if (value == null) {
					this.strings[9] = string.Empty;
				}
				else {
					this.strings[9] = value;
				}
			}
			get { return (string)this.strings[9]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String11 {
			set {
				if (value == null) {
					this.strings[10] = string.Empty;
				}
				else {
					this.strings[10] = value;
				}
			}
			get { return (string)this.strings[10]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String12 {
			set {
				if (value == null) {
					this.strings[11] = string.Empty;
				}
				else {
					this.strings[11] = value;
				}
			}
			get { return (string)this.strings[11]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String13 {
			set {
				if (value == null) {
					this.strings[12] = string.Empty;
				}
				else {
					this.strings[12] = value;
				}
			}
			get { return (string)this.strings[12]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String14 {
			set {
				if (value == null) {
					this.strings[13] = string.Empty;
				}
				else {
					this.strings[13] = value;
				}
			}
			get { return (string)this.strings[13]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String15 {
			set {
				if (value == null) {
					this.strings[14] = string.Empty;
				}
				else {
					this.strings[14] = value;
				}
			}
			get { return (string)this.strings[14]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String16 {
			set {
				if (value == null) {
					this.strings[15] = string.Empty;
				}
				else {
					this.strings[15] = value;
				}
			}
			get { return (string)this.strings[15]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String17 {
			set {
				if (value == null) {
					this.strings[16] = string.Empty;
				}
				else {
					this.strings[16] = value;
				}
			}
			get { return (string)this.strings[16]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String18 {
			set {
				if (value == null) {
					this.strings[17] = string.Empty;
				}
				else {
					this.strings[17] = value;
				}
			}
			get { return (string)this.strings[17]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String19 {
			set {
				if (value == null) {
					this.strings[18] = string.Empty;
				}
				else {
					this.strings[18] = value;
				}
			}
			get { return (string)this.strings[18]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String20 {
			set {
				if (value == null) {
					this.strings[19] = string.Empty;
				}
				else {
					this.strings[19] = value;
				}
			}
			get { return (string)this.strings[19]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String21 {
			set {
				if (value == null) {
					this.strings[20] = string.Empty;
				}
				else {
					this.strings[20] = value;
				}
			}
			get { return (string)this.strings[20]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String22 {
			set {
				if (value == null) {
					this.strings[21] = string.Empty;
				}
				else {
					this.strings[21] = value;
				}
			}
			get { return (string)this.strings[21]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String23 {
			set {
				if (value == null) {
					this.strings[22] = string.Empty;
				}
				else {
					this.strings[22] = value;
				}
			}
			get { return (string)this.strings[22]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String24 {
			set {
				if (value == null) {
					this.strings[23] = string.Empty;
				}
				else {
					this.strings[23] = value;
				}
			}
			get { return (string)this.strings[23]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String25 {
			set {
				if (value == null) {
					this.strings[24] = string.Empty;
				}
				else {
					this.strings[24] = value;
				}
			}
			get { return (string)this.strings[24]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String26 {
			set {
				if (value == null) {
					this.strings[25] = string.Empty;
				}
				else {
					this.strings[25] = value;
				}
			}
			get { return (string)this.strings[25]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String27 {
			set {
				if (value == null) {
					this.strings[26] = string.Empty;
				}
				else {
					this.strings[26] = value;
				}
			}
			get { return (string)this.strings[26]; }
		}

		[
		Browsable(true),
		Description("Returns or sets the topic's string."),
		DefaultValue("")]
		public string String28 {
			set {
				if (value == null) {
					this.strings[27] = string.Empty;
				}
				else {
					this.strings[27] = value;
				}
			}
			get { return (string)this.strings[27]; }
		}

		/// <summary>
		/// Child topics that Dispose disposes together with this one.
		/// </summary>
		internal ArrayList NestedTopics {
			get { return this.nestedTopics; }
		}

		internal bool IsValueChanged {
			set { this.valueChanged = value; }
			get { return this.valueChanged; }
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Calls the RefreshData handler, records in valueChanged whether the result differs from
		/// oldValue, then stores the result as oldValue. Null on both sides counts as unchanged,
		/// while null on only one side counts as changed. With several handlers attached, the
		/// delegate call yields the last handler's result.
		/// </summary>
		internal object DoRefreshData() {
			this.valueChanged = false;
			if (this.RefreshData != null) {
				object val = this.RefreshData(this);
				if (this.oldValue == null) {
					if (val != null) {
						this.valueChanged = true;
					}
				}
				else {
					if (val == null) {
						this.valueChanged = true;
					}
					else {
						// Values of different runtime types always count as changed, before Equals
						// is consulted. Example: an old int 5 and a new int 5 are unchanged, while
						// an old int 5 and a new double 5.0 are changed.
						if (val.GetType().Equals(this.oldValue.GetType()) == false) {
							this.valueChanged = true;
						}
						else {
							if(val.Equals(this.oldValue) == false) {
								this.valueChanged = true;
							}
						}
					}
				}
				this.oldValue = val;
				return val;
			}
			// With no handler attached this returns the string "Unrecognized", leaves valueChanged
			// false and keeps oldValue.
			return "Unrecognized";
		}

		/// <summary>
		/// Clears the cached Text before raising Disconnect, so the next read rebuilds it from the
		/// current slots.
		/// </summary>
		internal void DoDisconnect() {
			this.fullString = string.Empty;
			if (this.Disconnect != null) {
				this.Disconnect(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Rebuilds the cached Text from all slots before raising Connect, so Connect handlers see
		/// the current strings through Text.
		/// </summary>
		internal void DoConnect() {
			this.fullString = string.Empty;
			for(int i=0; i<this.strings.Count; i++) {
				this.fullString += this.strings[i];
			}
			if (this.Connect != null) {
				this.Connect(this, EventArgs.Empty);
			}
		}
		#endregion
	}
	#endregion
}
