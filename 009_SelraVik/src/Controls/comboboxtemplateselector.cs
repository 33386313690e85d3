/*
 * Picks the combo box item template: a FeedFields item whose IsMetaColumn is true gets IsMetaData,
 * while any other item, including null or a different type, gets NoMetaData.
 */
using SelraVik.Class;
using System.Windows;
using System.Windows.Controls;

namespace SelraVik.Controls
{
    public class ComboBoxTemplateSelector : DataTemplateSelector
    {
        public DataTemplate IsMetaData { private get; set; }
        public DataTemplate NoMetaData { private get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FeedFields t = item as FeedFields;
            if (t == null)
            {
                return NoMetaData;
            }
            if (!t.IsMetaColumn)
            {
                return NoMetaData;
            }
            return IsMetaData;
        }
    }
}
