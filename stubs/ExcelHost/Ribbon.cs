// Part of the Excel stand-in (stubs/ExcelHost): the add-in's ribbon XML shown as text, its callbacks called as Excel calls them.
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ExcelDna.Integration.CustomUI;

namespace ExcelHost
{
    internal class RibbonControl : IRibbonControl
    {
        public string Id { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>The host asks the callbacks afresh each time it shows or presses a control, so an invalidated control needs nothing more.</summary>
    internal class RibbonUI : IRibbonUI
    {
        public void InvalidateControl(string controlID) { }
    }

    internal class Ribbon
    {
        private readonly object _owner;
        private readonly XElement _root;

        public Ribbon(object owner, string xml)
        {
            _owner = owner;
            _root = XElement.Parse(xml);
        }

        /// <summary>Excel calls the onLoad callback once the ribbon is loaded.</summary>
        public void Load()
        {
            var onLoad = (string)_root.Attribute("onLoad");
            if (onLoad != null)
                Invoke(onLoad, new RibbonUI());
        }

        /// <summary>Every element with an id, indented by depth, with its label and state (hidden, disabled).</summary>
        public void Show(Action<string> print)
        {
            foreach (var e in _root.Descendants().Where(d => d.Attribute("id") != null))
            {
                var depth = e.Ancestors().Count(a => a.Attribute("id") != null);
                string state;
                try { state = !Visible(e) ? " (hidden)" : !Enabled(e) ? " (disabled)" : ""; }
                catch (Exception ex) { state = " (callback failed: " + Program.Reason(ex) + ")"; }
                print(new string(' ', 2 * depth) + e.Name.LocalName + " " + (string)e.Attribute("id") + " \"" + (string)e.Attribute("label") + "\"" + state);
            }
        }

        /// <summary>Presses a control: only a visible, enabled one with an onAction callback does anything.</summary>
        public string Press(string id)
        {
            var e = _root.Descendants().FirstOrDefault(d => (string)d.Attribute("id") == id);
            if (e == null) return "no control " + id;
            if (!e.AncestorsAndSelf().All(Visible)) return id + " is hidden";
            if (!e.AncestorsAndSelf().All(Enabled)) return id + " is disabled";
            var onAction = (string)e.Attribute("onAction");
            if (onAction == null) return id + " has no action";
            Invoke(onAction, Control(e));
            return "pressed " + id;
        }

        private bool Visible(XElement e)
        {
            var getVisible = (string)e.Attribute("getVisible");
            if (getVisible != null) return (bool)Invoke(getVisible, Control(e));
            return (string)e.Attribute("visible") != "false";
        }

        private bool Enabled(XElement e)
        {
            var getEnabled = (string)e.Attribute("getEnabled");
            if (getEnabled != null) return (bool)Invoke(getEnabled, Control(e));
            return (string)e.Attribute("enabled") != "false";
        }

        private static RibbonControl Control(XElement e)
        {
            return new RibbonControl { Id = (string)e.Attribute("id"), Tag = (string)e.Attribute("tag") ?? "" };
        }

        private object Invoke(string callback, object argument)
        {
            var method = _owner.GetType().GetMethod(callback, BindingFlags.Public | BindingFlags.Instance);
            if (method == null)
                throw new MissingMethodException(_owner.GetType().Name, callback);
            try { return method.Invoke(_owner, new[] { argument }); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }
    }
}
