/*
 * Picks the WPF DataTemplate for each grid column definition by looking up a named resource from
 * the container.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SelraVik.ViewModels;

namespace SelraVik.ViewModels
{
    public class ColumnTemplateSelector : DataTemplateSelector
    {
        // This is a DataTemplateSelector, it will deliver back the DataTemplate that is matching the conditions specified.

        public override System.Windows.DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            string dataTemplateName = "DefaultColumnTemplate";
            Column colDef = (Column) item;

            
            // The favorite check comes first, so it wins even for a column marked unbound, and any
            // other column gets the default template. item must be a Column with a non-null
            // FieldName.
            if (colDef.FieldName.Equals("IsFavorite", StringComparison.InvariantCultureIgnoreCase))
            {
                dataTemplateName = "FavoriteImageColumnTemplate";
            }
            else if(colDef.IsUnbond)
            {
                dataTemplateName = "UnbondColTemplate";
            }

           // FindResource searches upward from the container and throws if no resource has that
           // key.
           return ((Control)container).FindResource(dataTemplateName) as DataTemplate;
        }
    }
}
