// Stand-in for NetOffice ExcelApi: the in-memory cell store, A1 addresses and value conversions behind Range.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace NetOffice.ExcelApi
{
    /// <summary>A rectangle of cells, 1-based and inclusive.</summary>
    internal struct Area
    {
        public int R1, C1, R2, C2;
        public Area(int r1, int c1, int r2, int c2)
        {
            R1 = Math.Min(r1, r2); R2 = Math.Max(r1, r2); C1 = Math.Min(c1, c2); C2 = Math.Max(c1, c2);
        }
        public int Rows => R2 - R1 + 1;
        public int Cols => C2 - C1 + 1;
        public long Count => (long)Rows * Cols;
        public bool Contains(int r, int c) => r >= R1 && r <= R2 && c >= C1 && c <= C2;
        public bool IsWholeColumns => R1 == 1 && R2 == A1.MaxRows;
        public bool IsWholeRows => C1 == 1 && C2 == A1.MaxCols;
        public static Area Union(Area a, Area b) => new Area(Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2));
    }

    /// <summary>A1 notation.</summary>
    internal static class A1
    {
        public const int MaxRows = 1048576, MaxCols = 16384;
        private static readonly Regex CellRx = new Regex(@"^\$?([A-Za-z]{1,3})\$?(\d{1,7})$");
        private static readonly Regex ColsRx = new Regex(@"^\$?([A-Za-z]{1,3}):\$?([A-Za-z]{1,3})$");
        private static readonly Regex RowsRx = new Regex(@"^\$?(\d{1,7}):\$?(\d{1,7})$");

        public static string ColumnName(int c)
        {
            var sb = new StringBuilder();
            while (c > 0) { c--; sb.Insert(0, (char)('A' + c % 26)); c /= 26; }
            return sb.ToString();
        }

        public static int ColumnNumber(string letters)
        {
            var n = 0;
            foreach (var ch in letters.ToUpperInvariant()) n = n * 26 + (ch - 'A' + 1);
            return n;
        }

        public static bool TryParseCell(string s, out int r, out int c)
        {
            r = c = 0;
            var m = CellRx.Match(s.Trim());
            if (!m.Success) return false;
            c = ColumnNumber(m.Groups[1].Value);
            r = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            return r >= 1 && r <= MaxRows && c >= 1 && c <= MaxCols;
        }

        /// <summary>"A1", "$A$1", "A1:B2", "A:C", "3:5" (no sheet part).</summary>
        public static bool TryParseArea(string s, out Area area)
        {
            area = default(Area);
            s = s.Trim();
            var m = ColsRx.Match(s);
            if (m.Success)
            {
                int c1 = ColumnNumber(m.Groups[1].Value), c2 = ColumnNumber(m.Groups[2].Value);
                if (c1 > MaxCols || c2 > MaxCols) return false;
                area = new Area(1, c1, MaxRows, c2);
                return true;
            }
            m = RowsRx.Match(s);
            if (m.Success)
            {
                int r1 = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), r2 = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                if (r1 < 1 || r2 < 1 || r1 > MaxRows || r2 > MaxRows) return false;
                area = new Area(r1, 1, r2, MaxCols);
                return true;
            }
            var parts = s.Split(':');
            if (parts.Length > 2) return false;
            if (!TryParseCell(parts[0], out var ra, out var ca)) return false;
            int rb = ra, cb = ca;
            if (parts.Length == 2 && !TryParseCell(parts[1], out rb, out cb)) return false;
            area = new Area(ra, ca, rb, cb);
            return true;
        }

        /// <summary>Splits "Sheet1!A1", "'My Sheet'!A1" or "[Book1]Sheet1!A1" into book, sheet and the rest.</summary>
        public static string SplitSheet(string address, out string sheet, out string book)
        {
            sheet = null; book = null;
            var bang = address.LastIndexOf('!');
            if (bang < 0) return address;
            var sheetPart = address.Substring(0, bang).Trim();
            if (sheetPart.StartsWith("=")) sheetPart = sheetPart.Substring(1);
            if (sheetPart.Length > 1 && sheetPart[0] == '\'' && sheetPart[sheetPart.Length - 1] == '\'')
                sheetPart = sheetPart.Substring(1, sheetPart.Length - 2).Replace("''", "'");
            var close = sheetPart.IndexOf(']');
            if (sheetPart.StartsWith("[") && close > 0)
            {
                book = sheetPart.Substring(1, close - 1);
                sheetPart = sheetPart.Substring(close + 1);
            }
            sheet = sheetPart;
            return address.Substring(bang + 1);
        }

        public static string Cell(int r, int c, bool absRow, bool absCol) =>
            (absCol ? "$" : "") + ColumnName(c) + (absRow ? "$" : "") + r.ToString(CultureInfo.InvariantCulture);

        public static string AreaA1(Area a, bool absRow, bool absCol)
        {
            if (a.IsWholeColumns && !a.IsWholeRows)
                return (absCol ? "$" : "") + ColumnName(a.C1) + ":" + (absCol ? "$" : "") + ColumnName(a.C2);
            if (a.IsWholeRows)
                return (absRow ? "$" : "") + a.R1 + ":" + (absRow ? "$" : "") + a.R2;
            var first = Cell(a.R1, a.C1, absRow, absCol);
            return a.Count == 1 ? first : first + ":" + Cell(a.R2, a.C2, absRow, absCol);
        }

        /// <summary>A sheet reference ("Sheet1" or "[Book1]Sheet1") as Excel writes it: quoted when it holds anything but letters, digits, _ and .</summary>
        public static string QuoteSheet(string name) =>
            Regex.IsMatch(name, @"^(\[[A-Za-z0-9_.]+\])?[A-Za-z_][A-Za-z0-9_.]*$") && !CellRx.IsMatch(name) ? name : "'" + name.Replace("'", "''") + "'";

        private static readonly Regex RefRx = new Regex(@"(?<![A-Za-z0-9_.$\]])(\$?)([A-Za-z]{1,3})(\$?)(\d{1,7})(?![A-Za-z0-9_(!\[])");

        /// <summary>Moves the relative A1 references of a formula by (dr, dc), as Excel does when it fills or copies a formula.
        /// Text inside double quotes is left alone; a reference moved off the sheet becomes #REF!.</summary>
        public static string ShiftFormula(string formula, int dr, int dc)
        {
            if (string.IsNullOrEmpty(formula) || formula[0] != '=' || (dr == 0 && dc == 0)) return formula;
            var sb = new StringBuilder();
            var parts = formula.Split('"');
            for (var i = 0; i < parts.Length; i++)
            {
                if (i > 0) sb.Append('"');
                if (i % 2 == 1) { sb.Append(parts[i]); continue; }
                sb.Append(RefRx.Replace(parts[i], m =>
                {
                    const int g = 1;
                    bool absC = m.Groups[g].Value == "$", absR = m.Groups[g + 2].Value == "$";
                    var c = ColumnNumber(m.Groups[g + 1].Value);
                    var r = int.Parse(m.Groups[g + 3].Value, CultureInfo.InvariantCulture);
                    if (c > MaxCols || r < 1 || r > MaxRows) return m.Value;
                    if (!absR) r += dr;
                    if (!absC) c += dc;
                    if (r < 1 || r > MaxRows || c < 1 || c > MaxCols) return "#REF!";
                    return Cell(r, c, absR, absC);
                }));
            }
            return sb.ToString();
        }

        public static COMException Fail(string what) => new COMException(what, unchecked((int)0x800A03EC));
    }

    /// <summary>An error value in a cell (#N/A, #VALUE!, ...); COM hands it out as the Int32 CVErr code.</summary>
    internal sealed class CellError
    {
        public readonly int Code;
        public CellError(int code) { Code = code; }
        public int ComValue => unchecked((int)0x800A0000) | Code;
        public override string ToString()
        {
            switch (Code)
            {
                case 2000: return "#NULL!";
                case 2007: return "#DIV/0!";
                case 2015: return "#VALUE!";
                case 2023: return "#REF!";
                case 2029: return "#NAME?";
                case 2036: return "#NUM!";
                default: return "#N/A";
            }
        }
        public static readonly CellError NA = new CellError(2042);
    }

    /// <summary>Everything one cell keeps.</summary>
    internal sealed class CellData
    {
        public object Value;            // null, double, string, bool, DateTime or CellError
        public string Formula;          // "=..." or null
        public string NumberFormat = "General";
        public string CommentText;
        public double InteriorColor = 16777215;
        public int InteriorColorIndex = -4142;
        public double FontColor;
        public int FontColorIndex = -4105;
        public bool Bold, Italic;
        public string FontName = "Calibri";
        public int Underline = -4142;
        public object HorizontalAlignment = 1;
        public bool WrapText;
        public Dictionary<int, object> BorderStyles;   // XlBordersIndex edge -> XlLineStyle

        public bool IsBlank => Value == null && Formula == null;

        public CellData Clone()
        {
            var c = (CellData)MemberwiseClone();
            if (BorderStyles != null) c.BorderStyles = new Dictionary<int, object>(BorderStyles);
            return c;
        }

        public void CopyFormatFrom(CellData s)
        {
            NumberFormat = s.NumberFormat; InteriorColor = s.InteriorColor; InteriorColorIndex = s.InteriorColorIndex;
            FontColor = s.FontColor; FontColorIndex = s.FontColorIndex; Bold = s.Bold; Italic = s.Italic; FontName = s.FontName;
            Underline = s.Underline; HorizontalAlignment = s.HorizontalAlignment; WrapText = s.WrapText;
            BorderStyles = s.BorderStyles == null ? null : new Dictionary<int, object>(s.BorderStyles);
        }

        public void ClearFormats() => CopyFormatFrom(Blank);

        public static readonly CellData Blank = new CellData();
    }

    /// <summary>Conversions between .NET values and what a cell holds, and the cell's display text.</summary>
    internal static class CellValues
    {
        /// <summary>What Excel stores when a value is written through Value/Value2; text starting with "=" comes back in formula instead.</summary>
        public static object ToStored(object value, string numberFormat, out string formula)
        {
            formula = null;
            switch (value)
            {
                case null: return null;
                case DBNull _: return null;
                case System.Reflection.Missing _: return null;
                case CellError e: return e;
                case ErrorWrapper w: return new CellError(w.ErrorCode & 0xFFFF);   // COM's error value (VT_ERROR), as the host writes #N/A etc.
                case bool b: return b;
                case DateTime d: return d;
                case string s:
                    if (s.Length == 0) return null;
                    if (numberFormat == "@") return s;
                    if (s.Length > 1 && s[0] == '=') { formula = s; return null; }
                    if (s[0] == '\'') return s.Substring(1);
                    if (TryNumber(s, out var num)) return num;
                    if (s.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return true;
                    if (s.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return false;
                    return s;
                case char ch: return ch.ToString();
                case Enum en: return Convert.ToDouble(en, CultureInfo.InvariantCulture);
                case IConvertible conv when IsNumber(value): return conv.ToDouble(CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        /// <summary>Text Excel reads as a number: plain or exponent notation, or thousands grouped in threes; not NaN/Infinity.</summary>
        private static bool TryNumber(string s, out double num)
        {
            var nf = CultureInfo.CurrentCulture.NumberFormat;
            if (!double.TryParse(s, NumberStyles.Float, nf, out num))
            {
                var grouped = "^\\s*[-+]?\\d{1,3}(" + Regex.Escape(nf.NumberGroupSeparator) + "\\d{3})+(" + Regex.Escape(nf.NumberDecimalSeparator) + "\\d*)?\\s*$";
                if (!Regex.IsMatch(s, grouped) || !double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, nf, out num)) return false;
            }
            return !double.IsNaN(num) && !double.IsInfinity(num);
        }

        public static bool IsNumber(object v) =>
            v is double || v is float || v is int || v is long || v is short || v is byte || v is decimal || v is uint || v is ulong || v is ushort || v is sbyte;

        /// <summary>The cell as Range.Value reads it: dates as DateTime.</summary>
        public static object ToValue(CellData c)
        {
            var v = c.Value;
            if (v is CellError e) return e.ComValue;
            if (v is double d && IsDateFormat(c.NumberFormat) && d > -657435 && d < 2958466) return DateTime.FromOADate(d);
            return v;
        }

        /// <summary>The cell as Range.Value2 reads it: dates as serial numbers.</summary>
        public static object ToValue2(CellData c)
        {
            var v = c.Value;
            if (v is CellError e) return e.ComValue;
            if (v is DateTime dt) return dt.ToOADate();
            return v;
        }

        /// <summary>The cell as Range.Formula reads it: the formula, else the constant as text.</summary>
        public static string ToFormula(CellData c)
        {
            if (c.Formula != null) return c.Formula;
            switch (c.Value)
            {
                case null: return "";
                case bool b: return b ? "TRUE" : "FALSE";
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case DateTime dt: return dt.TimeOfDay == TimeSpan.Zero ? dt.ToString("M/d/yyyy", CultureInfo.InvariantCulture) : dt.ToString("M/d/yyyy H:mm:ss", CultureInfo.InvariantCulture);
                default: return c.Value.ToString();
            }
        }

        public static bool IsDateFormat(string fmt)
        {
            if (string.IsNullOrEmpty(fmt) || fmt.Equals("General", StringComparison.OrdinalIgnoreCase)) return false;
            var bare = Regex.Replace(fmt, "\"[^\"]*\"|\\[[^\\]]*\\]|\\\\.", "");
            return Regex.IsMatch(bare, "[dDyY]|[hH]|(?<![A-Za-z])[mM]+(?![A-Za-z])") && !bare.Contains("0") && !bare.Contains("#");
        }

        /// <summary>The cell's display text (Range.Text).</summary>
        public static string ToText(CellData c)
        {
            var v = c.Value;
            switch (v)
            {
                case null: return "";
                case string s: return s;
                case bool b: return b ? "TRUE" : "FALSE";
                case CellError e: return e.ToString();
                case DateTime dt: return FormatNumber(dt.ToOADate(), c.NumberFormat);
                case double d: return FormatNumber(d, c.NumberFormat);
                default: return v.ToString();
            }
        }

        public static string FormatNumber(double d, string fmt)
        {
            if (string.IsNullOrEmpty(fmt) || fmt.Equals("General", StringComparison.OrdinalIgnoreCase) || fmt == "@")
                return General(d);
            try
            {
                if (IsDateFormat(fmt)) return DateTime.FromOADate(d).ToString(DateFormatToNet(fmt), CultureInfo.CurrentCulture);
                var sections = fmt.Split(';');
                var section = d < 0 && sections.Length > 1 ? sections[1] : d == 0 && sections.Length > 2 ? sections[2] : sections[0];
                section = Regex.Replace(section, @"\[[^\]]*\]|_.|\*.", "");
                if (d < 0 && sections.Length > 1) d = -d;
                if (section.Equals("General", StringComparison.OrdinalIgnoreCase)) return General(d);
                return d.ToString(section, CultureInfo.CurrentCulture);
            }
            catch (FormatException)
            {
                return General(d);
            }
        }

        private static string General(double d)
        {
            if (d == Math.Floor(d) && Math.Abs(d) < 1e11) return d.ToString("0", CultureInfo.CurrentCulture);
            var s = d.ToString("G10", CultureInfo.CurrentCulture);
            return s.Replace("E+0", "E+").Replace("E-0", "E-");
        }

        /// <summary>Excel date codes to .NET ones: m after h or before s is minutes, else month.</summary>
        public static string DateFormatToNet(string fmt)
        {
            fmt = Regex.Replace(fmt, @"\[[^\]]*\]", "");
            var tokens = Regex.Matches(fmt, "\"[^\"]*\"|\\\\.|[yY]+|[mM]+|[dD]+|[hH]+|[sS]+|AM/PM|am/pm|A/P|.");
            var list = new List<string>();
            foreach (Match t in tokens) list.Add(t.Value);
            var ampm = fmt.IndexOf("AM/PM", StringComparison.OrdinalIgnoreCase) >= 0;
            var sb = new StringBuilder();
            for (var i = 0; i < list.Count; i++)
            {
                var t = list[i];
                var lower = t.ToLowerInvariant();
                if (lower[0] == 'm' && lower.Trim('m').Length == 0)
                {
                    var prevIsHour = false;
                    for (var j = i - 1; j >= 0; j--) { var p = list[j].ToLowerInvariant(); if (p[0] == 'h') { prevIsHour = true; break; } if (char.IsLetter(p[0])) break; }
                    var nextIsSecond = false;
                    for (var j = i + 1; j < list.Count; j++) { var n = list[j].ToLowerInvariant(); if (n[0] == 's') { nextIsSecond = true; break; } if (char.IsLetter(n[0])) break; }
                    sb.Append(t.Length <= 2 && (prevIsHour || nextIsSecond) ? new string('m', t.Length) : new string('M', Math.Min(t.Length, 4)));
                }
                else if (lower[0] == 'y') sb.Append(t.Length <= 2 ? "yy" : "yyyy");
                else if (lower[0] == 'd') sb.Append(new string('d', Math.Min(t.Length, 4)));
                else if (lower[0] == 'h') sb.Append(new string(ampm ? 'h' : 'H', Math.Min(t.Length, 2)));
                else if (lower[0] == 's') sb.Append(new string('s', Math.Min(t.Length, 2)));
                else if (lower == "am/pm" || lower == "a/p") sb.Append("tt");
                else if (t[0] == '"' || t[0] == '\\') sb.Append(t[0] == '"' ? "'" + t.Trim('"') + "'" : t);
                else if (t == "/" || t == ":") sb.Append("\\" + t);
                else sb.Append(char.IsLetter(t[0]) ? "\\" + t : t);
            }
            return sb.ToString();
        }

        /// <summary>Wildcard match as Excel's Find and MATCH do it: * and ?, ~ escapes.</summary>
        public static bool Like(string text, string pattern, bool whole, bool matchCase)
        {
            var rx = new StringBuilder();
            for (var i = 0; i < pattern.Length; i++)
            {
                var ch = pattern[i];
                if (ch == '~' && i + 1 < pattern.Length) { rx.Append(Regex.Escape(pattern[++i].ToString())); continue; }
                rx.Append(ch == '*' ? ".*" : ch == '?' ? "." : Regex.Escape(ch.ToString()));
            }
            var expr = whole ? "^" + rx + "$" : rx.ToString();
            return Regex.IsMatch(text, expr, (matchCase ? RegexOptions.None : RegexOptions.IgnoreCase) | RegexOptions.Singleline);
        }

        private static readonly int[] Palette =
        {
            0x000000, 0xFFFFFF, 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFF00, 0xFF00FF, 0x00FFFF, 0x800000, 0x008000, 0x000080, 0x808000,
            0x800080, 0x008080, 0xC0C0C0, 0x808080, 0x9999FF, 0x993366, 0xFFFFCC, 0xCCFFFF, 0x660066, 0xFF8080, 0x0066CC, 0xCCCCFF,
            0x000080, 0xFF00FF, 0xFFFF00, 0x00FFFF, 0x800080, 0x800000, 0x008080, 0x0000FF, 0x00CCFF, 0xCCFFFF, 0xCCFFCC, 0xFFFF99,
            0x99CCFF, 0xFF99CC, 0xCC99FF, 0xFFCC99, 0x3366FF, 0x33CCCC, 0x99CC00, 0xFFCC00, 0xFF9900, 0xFF6600, 0x666699, 0x969696,
            0x003366, 0x339966, 0x003300, 0x333300, 0x993300, 0x993366, 0x333399, 0x333333
        };

        /// <summary>The BGR (OLE) colour of a palette index 1..56.</summary>
        public static double PaletteColor(int index)
        {
            var rgb = Palette[index - 1];
            return ((rgb >> 16) & 0xFF) | (rgb & 0xFF00) | ((rgb & 0xFF) << 16);
        }

        /// <summary>The palette index nearest to a BGR colour.</summary>
        public static int NearestIndex(double color)
        {
            var bgr = (int)color;
            int r = bgr & 0xFF, g = (bgr >> 8) & 0xFF, b = (bgr >> 16) & 0xFF;
            int best = 1, bestDist = int.MaxValue;
            for (var i = 0; i < Palette.Length; i++)
            {
                int pr = (Palette[i] >> 16) & 0xFF, pg = (Palette[i] >> 8) & 0xFF, pb = Palette[i] & 0xFF;
                var dist = (pr - r) * (pr - r) + (pg - g) * (pg - g) + (pb - b) * (pb - b);
                if (dist < bestDist) { bestDist = dist; best = i + 1; }
            }
            return best;
        }

        /// <summary>A colour as Excel takes it: an OLE/BGR number or a System.Drawing.Color.</summary>
        public static double ToOle(object color)
        {
            if (color is System.Drawing.Color col) return System.Drawing.ColorTranslator.ToOle(col);
            return Convert.ToDouble(color, CultureInfo.InvariantCulture);
        }

        public static bool IsMissing(object o) => o == null || o is System.Reflection.Missing;
    }
}
