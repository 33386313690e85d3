// Stand-in for NetOffice ExcelApi Interior, Font, Borders/Border and Comment: views on the cells of a Range.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NetOffice.ExcelApi.Enums;

namespace NetOffice.ExcelApi
{
    public class Interior : COMObject
    {
        private readonly Range Cells;
        internal Interior(Range range) : base(null, null) { Cells = range; }

        /// <summary>The fill colour (BGR number, or a System.Drawing.Color); 16777215 when there is no fill.</summary>
        public object Color
        {
            get => Cells.Shared(c => c.InteriorColor);
            set
            {
                var ole = CellValues.ToOle(value);
                Cells.Edit(c => { c.InteriorColor = ole; c.InteriorColorIndex = CellValues.NearestIndex(ole); }, true);
            }
        }

        /// <summary>The fill as a palette index 1-56; 0 or xlColorIndexNone (-4142) removes the fill.</summary>
        public object ColorIndex
        {
            get => Cells.Shared(c => c.InteriorColorIndex);
            set
            {
                var index = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                if (index < 1 || index > 56) Cells.Edit(c => { c.InteriorColor = 16777215; c.InteriorColorIndex = -4142; }, true);
                else Cells.Edit(c => { c.InteriorColor = CellValues.PaletteColor(index); c.InteriorColorIndex = index; }, true);
            }
        }
    }

    public class Font : COMObject
    {
        private readonly Range Cells;
        internal Font(Range range) : base(null, null) { Cells = range; }

        public object Color
        {
            get => Cells.Shared(c => c.FontColor);
            set { var ole = CellValues.ToOle(value); Cells.Edit(c => { c.FontColor = ole; c.FontColorIndex = CellValues.NearestIndex(ole); }, true); }
        }

        /// <summary>The font colour as a palette index 1-56; other values mean automatic (black).</summary>
        public object ColorIndex
        {
            get => Cells.Shared(c => c.FontColorIndex);
            set
            {
                var index = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                if (index < 1 || index > 56) Cells.Edit(c => { c.FontColor = 0; c.FontColorIndex = -4105; }, true);
                else Cells.Edit(c => { c.FontColor = CellValues.PaletteColor(index); c.FontColorIndex = index; }, true);
            }
        }

        public object Italic
        {
            get => Cells.Shared(c => c.Italic);
            set { var b = Convert.ToBoolean(value); Cells.Edit(c => c.Italic = b, true); }
        }

        /// <summary>An XlUnderlineStyle value (none -4142, single 2); true and false stand for single and none.</summary>
        public object Underline
        {
            get => Cells.Shared(c => c.Underline);
            set { var u = value is bool b ? (b ? 2 : -4142) : Convert.ToInt32(value, CultureInfo.InvariantCulture); Cells.Edit(c => c.Underline = u, true); }
        }

        public object Name
        {
            get => Cells.Shared(c => c.FontName);
            set { var n = Convert.ToString(value, CultureInfo.InvariantCulture); Cells.Edit(c => c.FontName = n, true); }
        }

        /// <summary>"Regular", "Bold", "Italic" or "Bold Italic"; a System.Drawing.FontStyle is taken too.</summary>
        public object FontStyle
        {
            get => Cells.Shared(c => c.Bold ? (c.Italic ? "Bold Italic" : "Bold") : c.Italic ? "Italic" : "Regular");
            set
            {
                bool bold, italic;
                if (value is System.Drawing.FontStyle fs)
                {
                    bold = (fs & System.Drawing.FontStyle.Bold) != 0;
                    italic = (fs & System.Drawing.FontStyle.Italic) != 0;
                }
                else
                {
                    var s = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
                    bold = s.IndexOf("Bold", StringComparison.OrdinalIgnoreCase) >= 0;
                    italic = s.IndexOf("Italic", StringComparison.OrdinalIgnoreCase) >= 0;
                }
                Cells.Edit(c => { c.Bold = bold; c.Italic = italic; }, true);
            }
        }
    }

    public class Borders : COMObject
    {
        private readonly Range Cells;
        internal Borders(Range range) : base(null, null) { Cells = range; }
        public Border this[XlBordersIndex index] => new Border(Cells, index);
    }

    /// <summary>One outer edge of a range; it lives on the cells along that edge.</summary>
    public class Border : COMObject
    {
        private readonly Range Cells;
        private readonly XlBordersIndex _edge;
        internal Border(Range range, XlBordersIndex edge) : base(null, null) { Cells = range; _edge = edge; }

        private IEnumerable<(int r, int c)> EdgeCells()
        {
            foreach (var a in Cells.AreaList)
            {
                switch (_edge)
                {
                    case XlBordersIndex.xlEdgeTop: for (var c = a.C1; c <= a.C2; c++) yield return (a.R1, c); break;
                    case XlBordersIndex.xlEdgeBottom: for (var c = a.C1; c <= a.C2; c++) yield return (a.R2, c); break;
                    case XlBordersIndex.xlEdgeLeft: for (var r = a.R1; r <= a.R2; r++) yield return (r, a.C1); break;
                    default: for (var r = a.R1; r <= a.R2; r++) yield return (r, a.C2); break;
                }
            }
        }

        /// <summary>An XlLineStyle value; xlLineStyleNone (-4142) where no line was drawn.</summary>
        public object LineStyle
        {
            get
            {
                var styles = EdgeCells().Take(100000).Select(p =>
                {
                    var cell = Cells.Sheet.Peek(p.r, p.c);
                    return cell.BorderStyles != null && cell.BorderStyles.TryGetValue((int)_edge, out var s) ? s : -4142;
                }).Distinct().ToList();
                return styles.Count == 1 ? styles[0] : null;
            }
            set
            {
                var style = value is Enum ? Convert.ToInt32(value) : value;
                foreach (var (r, c) in EdgeCells().Take(1000000).ToList())
                {
                    var cell = Cells.Sheet.Get(r, c);
                    if (cell.BorderStyles == null) cell.BorderStyles = new Dictionary<int, object>();
                    cell.BorderStyles[(int)_edge] = style;
                }
            }
        }
    }

    /// <summary>The comment of one cell.</summary>
    public class Comment : COMObject
    {
        private readonly Range Cells;
        internal Comment(Range cell) : base(null, null) { Cells = cell; }

        public string Text() => Cells.Sheet.Peek(Cells.Row, Cells.Column).CommentText;
    }
}
