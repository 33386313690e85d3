using Microsoft.Practices.Composite.Presentation.Commands;

namespace MIMICWPFLib.ViewModel
{

    /// <summary>
    /// Sets which action a notification's remedy command stands for; a new member needs handling
    /// wherever type is checked.
    /// </summary>
    public enum CommandType
    {
        removesearch,
        search       
    }

    /// <summary>
    /// Interface of the notification model. 
    /// </summary>
    public interface INotificationViewModel
    {
        /// <summary>
        /// Get or set the question asked to user. Example: "No results found. Would you like to remove all the filters?" type.It is bounded to ui search result notifications bar.
        /// </summary>
        string Question { get; set; }

        /// <summary>
        /// Gets or sets the result of query. It is bounded to result in the ui notifications bar.
        /// </summary>
        string Result { get; set; }

        /// <summary>
        /// Gets or sets the remedy/action for the user for corresponding question. Example: for question "No results found. Would you like to remove all the filters?" .Action item can be "Remove Filters". It is bounded to ui search result notifications bar.
        /// </summary>
        string RemedyCommandText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the notification bar containing the notification  should be shown or not.
        /// </summary>
        bool ShowNotificationBar { get; set; }

        /// <summary>
        /// Gets or sets the type of the command.  Used to differentiate between several notification types, like for search and remove search.
        /// </summary>
        CommandType type { get; set; }

        /// <summary>
        /// Creates delegatecommand instance corresponding to remedy text button
        /// For example; The Remedy action : "Remove Filters" is represented by an instance of remedy command object. And the command is executed for that instance.
        /// It is bounded to ui search result notifications bar.
        /// </summary>
        DelegateCommand<object> RemedyCommand { get; }

        /// <summary>
        /// Hide command which hides the notification bar.
        /// It is bounded to ui search result notifications bar.
        /// </summary>
        DelegateCommand<object> HideCommand { get; }
                 
    }
}
