// Stand-in for NetOffice OfficeApi CommandBars, CommandBar, CommandBarControls and the button/popup controls (in memory).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NetOffice.OfficeApi.Enums;

namespace NetOffice.OfficeApi
{
    public delegate void CommandBarButton_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    /// <summary>Excel's bars: the menu bar "Worksheet Menu Bar", the toolbars and the cell context menu "Cell".</summary>
    public class CommandBars : COMObject, IEnumerable<CommandBar>
    {
        private readonly List<CommandBar> _bars = new List<CommandBar>();

        internal CommandBars() : base(null, null)
        {
            foreach (var name in new[] { "Worksheet Menu Bar", "Standard", "Formatting", "Cell" }) _bars.Add(new CommandBar(this, name));
        }

        public CommandBar ActiveMenuBar => _bars[0];

        /// <summary>By 1-based position or by name.</summary>
        public CommandBar this[object Index]
        {
            get
            {
                if (Index is string name)
                    return _bars.FirstOrDefault(b => b.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                           ?? throw new System.Runtime.InteropServices.COMException("Invalid procedure call or argument", unchecked((int)0x80070057));
                return _bars[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1];
            }
        }

        internal void Remove(CommandBar bar) => _bars.Remove(bar);
        internal static bool Missing(object o) => o == null || o is System.Reflection.Missing;

        public IEnumerator<CommandBar> GetEnumerator() => _bars.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CommandBar : COMObject
    {
        private readonly CommandBars _owner;

        internal CommandBar(CommandBars owner, string name) : base(null, null)
        {
            _owner = owner;
            Name = name;
            Controls = new CommandBarControls();
        }

        public string Name { get; }
        public CommandBarControls Controls { get; }

        /// <summary>The first control of the given type and tag, searching popups too when Recursive (the controls here
        /// are all visible and have no built-in id).</summary>
        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null)
        {
            var recursive = !CommandBars.Missing(Recursive) && Convert.ToBoolean(Recursive);
            return Controls.Find(c =>
                (CommandBars.Missing(Type) || (int)c.Type == Convert.ToInt32(Type)) &&
                (CommandBars.Missing(Tag) || c.Tag == Convert.ToString(Tag, CultureInfo.InvariantCulture)), recursive);
        }

        public void Delete() => _owner.Remove(this);
    }

    public class CommandBarControls : COMObject, IEnumerable<CommandBarControl>
    {
        private readonly List<CommandBarControl> _controls = new List<CommandBarControl>();
        internal CommandBarControls() : base(null, null) { }

        /// <summary>Adds a button or a popup (at 1-based Before, else at the end).</summary>
        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            var type = CommandBars.Missing(Type) ? MsoControlType.msoControlButton : (MsoControlType)Convert.ToInt32(Type);
            CommandBarControl control = type == MsoControlType.msoControlPopup ? new CommandBarPopup(this) : (CommandBarControl)new CommandBarButton(this, type);
            var at = CommandBars.Missing(Before) ? _controls.Count : Math.Max(0, Math.Min(_controls.Count, Convert.ToInt32(Before) - 1));
            _controls.Insert(at, control);
            return control;
        }

        internal void Remove(CommandBarControl control) => _controls.Remove(control);
        internal int IndexOf(CommandBarControl control) => _controls.IndexOf(control) + 1;

        internal CommandBarControl Find(Func<CommandBarControl, bool> match, bool recursive)
        {
            foreach (var c in _controls)
            {
                if (match(c)) return c;
                if (recursive && c is CommandBarPopup popup)
                {
                    var inner = popup.Controls.Find(match, true);
                    if (inner != null) return inner;
                }
            }
            return null;
        }

        public IEnumerator<CommandBarControl> GetEnumerator() => _controls.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CommandBarControl : COMObject
    {
        internal readonly CommandBarControls Container;

        internal CommandBarControl(CommandBarControls container, MsoControlType type) : base(null, null)
        {
            Container = container;
            Type = type;
        }

        internal MsoControlType Type { get; }
        public string Caption { get; set; } = "";
        public string Tag { get; set; } = "";
        public bool Enabled { get; set; } = true;
        public bool BeginGroup { get; set; }
        public int Index => Container.IndexOf(this);

        public void Delete(object Temporary = null) => Container.Remove(this);

        /// <summary>Does what a click on the control does (the host's way to click a menu entry).</summary>
        public virtual void Execute() { }
    }

    public class CommandBarButton : CommandBarControl
    {
        internal CommandBarButton(CommandBarControls container, MsoControlType type) : base(container, type) { }

        public MsoButtonStyle Style { get; set; } = MsoButtonStyle.msoButtonAutomatic;

        public event CommandBarButton_ClickEventHandler ClickEvent;

        /// <summary>A click: raises ClickEvent when the button is enabled (and events are on).</summary>
        public override void Execute()
        {
            if (!Enabled || !Settings.EnableEvents) return;
            var cancel = false;
            ClickEvent?.Invoke(this, ref cancel);
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        internal CommandBarPopup(CommandBarControls container) : base(container, MsoControlType.msoControlPopup)
        {
            Controls = new CommandBarControls();
        }

        public CommandBarControls Controls { get; }
    }
}
