namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// Dialog model for configuring one shortcut profile: the profile's tree, and the relation
    /// hierarchy from which relations are added to it.
    /// </summary>
    public class ShortcutConfigureViewModel : ViewModelBase
    {
        public ShortcutConfigureViewModel(ShortcutTemplateViewModel shortcutTemplate, TreeViewModel treeModel)
        {
            ShortcutTemplate = shortcutTemplate;
            TreeModel = treeModel;
            DisplayName = "Configure Shortcut";
        }

        public ShortcutTemplateViewModel ShortcutTemplate { get; private set; }

        public TreeViewModel TreeModel { get; private set; }

        public string Title
        {
            get { return string.Format("Configure Shortcut - {0}", ShortcutTemplate.ShortcutProfile.Name); }
        }
    }
}
