/*
 * Static regex helpers that validate numeric and date-like text and split strings on a pattern.
 */
using System;
using System.Text.RegularExpressions;
using ExcelAddIn.UDFs;

namespace ExcelAddIn.Utils {
    public class RegexUtils {
        public static bool isDateNumber(String dt) {
            if (string.IsNullOrEmpty(dt)) return false;

            var pattern = "^(\\d+(.\\d*)?)$";
            var regex = new Regex(pattern);
            return regex.IsMatch(dt);
        }

        public static bool isNumberic(String message) {
            var regex = new Regex("^\\d+$");
            if (regex.IsMatch(message)) {
                return true;
            }

            return false;
        }

        public static bool isNumberic(String message, out int result) {
            var regex = new Regex("^\\d+$");
            // Digit-only text that overflows int, such as "99999999999", fails TryParse, so the
            // method returns false with result -1.
            result = -1;
            if (regex.IsMatch(message) && int.TryParse(message, out result)) {
                return true;
            }
            result = -1;
            return false;
        }

        public static bool IsValidDashCode(String date, bool isStartDate) {
            if (date == null) return true;
            if (DateTimeHandler.INCEPTION_DATE == date) return true;
            // Only start dates accept the ed/Ed/eD/ED and "+" prefixes. Both patterns match the
            // empty string.
            var pattern = isStartDate ? 
                "^$|^l|^L|^ed|^Ed|^eD|^ED|^\\+|^-|^msdate|^[0-9]" : 
                "^$|^l|^L|^-|^msdate|^[0-9]";

            return Regex.IsMatch(date, pattern);
        }

        public static String[] Split(String input, String separator) {
            // The separator is a regex pattern, so any metacharacters in it keep their regex
            // meaning.
            return Regex.Split(input, separator, RegexOptions.None);
        }

        public static bool isNumericWithDot(string value) {
            // Example: "0.05" and "1.50" match, while "0.50" and "0" do not.
            var pattern = @"^[1-9]\d*\.?\d*$|^0\.\d*[1-9]$";
            return Regex.IsMatch(value, pattern);
        }
    }
}
