// Part of the Excel stand-in (stubs/ExcelHost): reads a formula "=NAME(arg, ...)" whose arguments are literals or cell references.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ExcelHost
{
    /// <summary>An argument as typed: a literal (double, string, bool), a reference (sheet name or null, A1 area) or left out.</summary>
    internal class FormulaArg
    {
        public static readonly FormulaArg Missing = new FormulaArg();
        public object Literal;
        public string Sheet;
        public string Address;
        public bool IsReference => Address != null;
    }

    internal class Formula
    {
        public string Function;
        public List<FormulaArg> Args = new List<FormulaArg>();

        private static readonly Regex Call = new Regex(@"^\s*=\s*([A-Za-z_][A-Za-z0-9_.]*)\s*\((.*)\)\s*$", RegexOptions.Singleline);
        private static readonly Regex Reference = new Regex(@"^(?:(?:'((?:[^']|'')+)'|([A-Za-z_][A-Za-z0-9_. ]*))!)?(\$?[A-Za-z]{1,3}\$?\d+(?::\$?[A-Za-z]{1,3}\$?\d+)?)$");

        /// <summary>Null when the text is not one function call with literal or reference arguments.</summary>
        public static Formula Parse(string text)
        {
            var m = Call.Match(text);
            if (!m.Success)
                return null;
            var formula = new Formula { Function = m.Groups[1].Value };
            var body = m.Groups[2].Value;
            if (body.Trim().Length == 0)
                return formula;
            foreach (var part in SplitArgs(body))
            {
                var arg = ParseArg(part.Trim());
                if (arg == null)
                    return null;
                formula.Args.Add(arg);
            }
            return formula;
        }

        private static IEnumerable<string> SplitArgs(string body)
        {
            var current = new StringBuilder();
            var inQuotes = false;
            foreach (var ch in body)
            {
                if (ch == '"') inQuotes = !inQuotes;
                if (ch == ',' && !inQuotes)
                {
                    yield return current.ToString();
                    current.Clear();
                    continue;
                }
                current.Append(ch);
            }
            yield return current.ToString();
        }

        private static FormulaArg ParseArg(string s)
        {
            if (s.Length == 0)
                return FormulaArg.Missing;
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
                return new FormulaArg { Literal = s.Substring(1, s.Length - 2).Replace("\"\"", "\"") };
            if (s.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || s.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
                return new FormulaArg { Literal = s.Equals("TRUE", StringComparison.OrdinalIgnoreCase) };
            double d;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return new FormulaArg { Literal = d };
            var m = Reference.Match(s);
            if (!m.Success)
                return null;
            var sheet = m.Groups[1].Success ? m.Groups[1].Value.Replace("''", "'") : m.Groups[2].Success ? m.Groups[2].Value : null;
            return new FormulaArg { Sheet = sheet, Address = m.Groups[3].Value.Replace("$", "") };
        }
    }
}
