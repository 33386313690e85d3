/*
 * Turns an enum type into an array of EnumerationMember items for binding in WPF markup. Each item
 * holds the enum value and the text of its Description attribute, or the value's name when there
 * is no such attribute. The type is checked once in the constructor, and ProvideValue builds a new
 * array on each call.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Markup;

namespace ExcelAddIn.UI.Investments.Models
{
    public class EnumerationExtension : MarkupExtension
    {
        private Type _enumType;

        public EnumerationExtension(Type enumType)
        {
            if (enumType == null)
                throw new ArgumentNullException("enumType");

            EnumType = enumType;
        }

        public Type EnumType
        {
            get { return _enumType; }
            private set
            {
                // Setting the same type again returns early and skips the enum check.
                if (_enumType == value)
                    return;

                // Nullable enums are accepted. Their underlying enum type is stored, since
                // Enum.GetValues takes only enum types.
                var enumType = Nullable.GetUnderlyingType(value) ?? value;

                if (enumType.IsEnum == false)
                    throw new ArgumentException("Type must be an Enum.");

                _enumType = enumType;
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Values come back in the order Enum.GetValues gives them, so the array follows that
            // order.
            var enumValues = Enum.GetValues(EnumType);

            return (
              from object enumValue in enumValues
              select new EnumerationMember
              {
                  Value = enumValue,
                  Description = GetDescription(enumValue)
              }).ToArray();
        }

        /// <summary>
        /// Looks up the enum field whose name matches the value and reads the first
        /// DescriptionAttribute declared directly on it.
        /// </summary>
        private string GetDescription(object enumValue)
        {
            var descriptionAttribute = EnumType
              .GetField(enumValue.ToString())
              .GetCustomAttributes(typeof(DescriptionAttribute), false)
              .FirstOrDefault() as DescriptionAttribute;

            // For example, a member with [Description("Bid Price")] yields "Bid Price"; a member
            // without the attribute yields its own name.
            return descriptionAttribute != null
              ? descriptionAttribute.Description
              : enumValue.ToString();
        }
    }

    /// <summary>
    /// Holds one value/label pair for a list control, such as a combo box showing Description and
    /// returning Value.
    /// </summary>
    public class EnumerationMember
    {
        public string Description { get; set; }
        public object Value { get; set; }
    }
}
