/*
 * Carries the inputs for ShortcutRelationItem.BuildItem; for non-folder types, a non-null rel
 * takes precedence over name, description and path.
 */
using MIMICShared.Model;


namespace MIMICWPFLib.Model.Shortcuts {
    public class ShortcutItemParams {
        public ShortcutItemType xmimtype { get; set; }
        public string xmimpath { get; set; }
        public string name { get; set; }
        public string desc { get; set; }
        public relInfo rel { get; set; }

        public ShortcutItemParams() {
            rel = null;
        }
    }
}
