namespace MIMICWPFLib.Model.Shortcuts
{
    /// <summary>
    /// The xmimtype of a shortcut item. Relation shortcuts carry their relation's RelType value;
    /// a folder has the value -5 (ShortcutRelationItem.IsFolder).
    /// </summary>
    public enum ShortcutItemType
    {
        SHORTCUTFOLDER = -5
    }
}
