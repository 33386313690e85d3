using System;
using System.Windows;

namespace MIMICShared.Converter
{
    /// <summary>
    /// Multi-value converter used to make visiblity depends on multiple condition.
    /// </summary>
    public class VisibilityMultiORConverter : VisibilityMultiANDConverter
    {
        /// <summary>
        /// Gets the operator of AND or OR. Here it is OR.
        /// </summary>
        /// <param name="first">first boolean value.</param>
        /// <param name="second">second boolean value.</param>
        /// <returns>boolean value.</returns>
        protected override bool MultiOpr(bool first, bool second)
        {
            // Any single true value among the boolean inputs makes the element Visible.
            return first || second;
        }
    }
}
