/*
 * Identifiers is a user control whose DataContext is the model the factory builds for the given
 * ViewType, read back as SecurityIdentifier.
 */
using System.Windows.Controls;
using ExcelAddIn.UI.Investments.Models;
using MIMICShared;

namespace ExcelAddIn.UI.Investments
{
    /// <summary>
    /// Interaction logic for Identifiers.xaml
    /// </summary>
    public partial class Identifiers : UserControl
    {
        public Identifiers(ViewType viewType)
        {
            InitializeComponent();
            this.DataContext = ModelFactory.CreateModel(viewType);
        }

        private SecurityIdentifier IdentifiersOptions { get { return this.DataContext as SecurityIdentifier; } }
    }
}
