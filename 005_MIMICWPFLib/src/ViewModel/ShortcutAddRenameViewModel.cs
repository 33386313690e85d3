/*
 * Drives a dialog for naming a shortcut in add or rename mode. In rename mode the constructor
 * prefills Name from the manager's selected item. Each edit trims the name and clears the error.
 * OKExecute validates the name, then calls the manager's add or edit method and turns any
 * exception into ErrorMsg.
 */
using MIMICShared.Model;
using System;
using System.Text.RegularExpressions;

namespace MIMICWPFLib.ViewModel
{
    public class ShortcutAddRenameViewModel:ViewModelBase
    {
        public ShortcutManagerViewModel ManagerModel { get; set; }
        private string errorMsg = string.Empty;
        private const string invalidstring = "Shortcut name is invalid";
        /// <summary>
        /// In rename mode ManagerModel.SelectedItem must be non-null, since its Name is read at
        /// once.
        /// </summary>
        public ShortcutAddRenameViewModel(ShortcutManagerViewModel shmanager, bool isAdd)
        {
            ManagerModel = shmanager;
            IsAdd = isAdd;
            if (!IsAdd)
            {
                Name = ManagerModel.SelectedItem.Name;
            }

        }
        public bool IsAdd { get; set; }
        public const string ADD = "Add New Shortcut";
        public const string RENAME = "Rename Shortcut";        
        public const string ERROR = "Shortcut with the name already exists";
        public string Title
        {
            get { return (IsAdd) ? ADD : RENAME; }
        }
        private string name;
    
        public string Name
        {
            get { return name; }
            set
            {
                // Trim is called on the value, so Name must not be set to null; whitespace-only
                // input becomes empty, which also disables OK.
                name = value.Trim();
                ErrorMsg = string.Empty;
                OnPropertyChanged("Name");                
                OnPropertyChanged("IsOKEnabled");
                OnPropertyChanged("ErrorMsg");
            }
        }
        public bool IsOKEnabled
        {
            get { return !String.IsNullOrEmpty(name); }
        }

        public string ErrorMsg
        {
            get
            {
                return errorMsg;
            }
            set
            {
                errorMsg = value;
                OnPropertyChanged("ErrorMsg");
            }
        }

        /// <summary>
        /// Returns true only when the manager call finishes without throwing; with no ManagerModel
        /// it returns false and sets no message.
        /// </summary>
        public bool OKExecute()
        {
            bool status = false;
            if (ManagerModel != null)
            {
                if (String.IsNullOrEmpty(Name))
                {
                    ErrorMsg = "Name cannot be empty";
                    return status;
                }
                if (!IsValidShortcutName(Name))
                {
                    ErrorMsg = invalidstring;
                    return status;
                }                    

                try
                {
                    if (IsAdd)
                        ManagerModel.AddExecute(Name);
                    else
                        ManagerModel.EditExecute(Name);
                    status = true;
                }
                catch (Exception e)
                {
                    ErrorMsg = e.Message;
                    OnPropertyChanged("ErrorMsg");
                }               
            }
            return status;
        }
        public static bool IsValidShortcutName(String s)
        {
            // Allows only ASCII letters, digits, underscore, space, dollar sign and apostrophe, at
            // least one character: "my_cut $1" passes, while "a-b" fails on the hyphen.
            Regex regex = new Regex(@"^[a-zA-Z0-9_ $']+$");
            // Checked before the regex because a blank string such as "   " would otherwise match
            // the space class.
            if (String.IsNullOrEmpty(s) || String.IsNullOrEmpty(s.Trim()))
                return false;
            return regex.IsMatch(s);            
        }
    }
}
