using Microsoft.Practices.Composite.Presentation.Commands;

namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// The add-in's global commands. They are static, so registrations survive from one dialog to
    /// the next (MainWindowViewModel unregisters the leftovers); the proxy hands them to the view
    /// models.
    /// </summary>
    public static class AddInCommands
    {
        public static readonly CompositeCommand SearchCommand = new CompositeCommand();
        public static readonly CompositeCommand AddToBasketCommand = new CompositeCommand();
        public static readonly CompositeCommand GoClickedCommand = new CompositeCommand();
    }

    public class AddInCommandProxy
    {
        public virtual CompositeCommand SearchCommand
        {
            get { return AddInCommands.SearchCommand; }
        }

        public virtual CompositeCommand AddToBasketCommand
        {
            get { return AddInCommands.AddToBasketCommand; }
        }

        public virtual CompositeCommand GoClickedCommand
        {
            get { return AddInCommands.GoClickedCommand; }
        }
    }
}
