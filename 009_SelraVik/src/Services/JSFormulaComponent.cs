/*
 * Holds one piece of formula text with the brush it is drawn in, taking highlighted pieces'
 * colours from a shared seven-colour palette and using black otherwise.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace SelraVik.Services
{
    public class JSFormulaComponent
    {
        private JSFormulaComponent() { }

        /// <summary>
        /// JSFormulaIndexToColorConverter picks from this same list, so a given index gets the same
        /// colour in both places.
        /// </summary>
        public static List<SolidColorBrush> Colors = new List<SolidColorBrush>()
        {
            new SolidColorBrush(System.Windows.Media.Color.FromRgb(50, 106, 199)),
            new SolidColorBrush(System.Windows.Media.Color.FromRgb(192, 53, 62)),
            new SolidColorBrush(System.Windows.Media.Color.FromRgb(129, 87, 183)),
            new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 124, 32)),
            new SolidColorBrush(System.Windows.Media.Color.FromRgb(176, 62, 132)),
            new SolidColorBrush(System.Windows.Media.Color.FromRgb(182, 73, 0)),
            new SolidColorBrush(System.Windows.Media.Color.FromRgb(38, 115, 146))
        };

        public JSFormulaComponent(System.Tuple<string, JSFormulaParameterType, bool, bool> value, bool highlight, int index = -1)
        {
            // Only the tuple's first item is read; the other three are ignored here.
            Value = value.Item1;
            if (highlight)
            {
                // The remainder wraps the index around the palette, e.g. index 9 becomes 2; the
                // default -1 stays -1 because C# keeps the dividend's sign, and that case gets
                // green.
                index %= Colors.Count;
                if (index == -1)
                {
                    Color = Brushes.Green;
                }
                else
                {
                    Color = Colors[index];
                }
            }
            else
            {
                Color = Brushes.Black;
            }
        }

        public JSFormulaComponent(string value)
        {
            Value = value;
            Color = Brushes.Black;
        }

        public string Value { get; set; }

        public Brush Color { get; set; }

        public override string ToString()
        {
            return Value;
        }
    }
}
