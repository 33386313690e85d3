namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// Dialog model for adding a folder to a shortcut profile or editing the selected shortcut's
    /// name and description. The view checks the name; a service error comes back as an
    /// exception, which the view shows in ErrorMsg.
    /// </summary>
    public class ShortcutItemAddEditViewModel : ViewModelBase
    {
        private string _name;
        private string _description;
        private string _errorMsg = string.Empty;

        public ShortcutItemAddEditViewModel(ShortcutTemplateViewModel shortcutTemplate, bool isAdd)
        {
            ShortcutTemplate = shortcutTemplate;
            IsAdd = isAdd;
            // Editing starts from the selected shortcut's current values.
            if (!IsAdd && ShortcutTemplate != null && ShortcutTemplate.ConfigSelectedItem != null)
            {
                _name = ShortcutTemplate.ConfigSelectedItem.ShortcutName;
                _description = ShortcutTemplate.ConfigSelectedItem.ShortCutDescription;
            }
        }

        public ShortcutTemplateViewModel ShortcutTemplate { get; private set; }

        public bool IsAdd { get; private set; }

        public string Title
        {
            get { return IsAdd ? ShortcutTemplateViewModel.ADD_FOLDER_TITLE : ShortcutTemplateViewModel.EDIT_SHORTCUT; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                ErrorMsg = string.Empty;
                OnPropertyChanged("Name");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        public string ErrorMsg
        {
            get { return _errorMsg; }
            set
            {
                _errorMsg = value;
                OnPropertyChanged("ErrorMsg");
            }
        }

        public void OKExecute()
        {
            if (IsAdd)
                ShortcutTemplate.AddFolderExecute(Name, Description ?? string.Empty);
            else
                ShortcutTemplate.EditExecute(Name, Description ?? string.Empty);
        }
    }
}
