using Microsoft.Practices.Composite.Presentation.Commands;

namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// Hands the add-in's global commands to the view models. They are static, so registrations
    /// survive from one dialog to the next (MainWindowViewModel unregisters the leftovers).
    /// </summary>
    public class AddInCommandProxy
    {
        private static readonly CompositeCommand searchCommand = new CompositeCommand();
        private static readonly CompositeCommand addToBasketCommand = new CompositeCommand();
        private static readonly CompositeCommand goClickedCommand = new CompositeCommand();

        public virtual CompositeCommand SearchCommand
        {
            get { return searchCommand; }
        }

        public virtual CompositeCommand AddToBasketCommand
        {
            get { return addToBasketCommand; }
        }

        public virtual CompositeCommand GoClickedCommand
        {
            get { return goClickedCommand; }
        }
    }
}
