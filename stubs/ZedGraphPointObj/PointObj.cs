// A stand-in for ZedGraph's PointObj, used here because the served ZedGraph 5.2.1 lacks it: a
// GraphObj that draws one symbol of the given size (points) and colour at an (x, y) position.
using System;
using System.Drawing;

namespace ZedGraph
{
    public class PointObj : GraphObj, ICloneable
    {
        public PointObj(double x, double y, double width, double height, SymbolType type, Color color)
            : base(x, y, width, height)
        {
            Symbol = new Symbol(type, color) { Size = (float)Math.Max(width, height) };
            Symbol.Fill = new Fill(color);
        }

        public PointObj(PointObj rhs) : base(rhs)
        {
            Symbol = rhs.Symbol.Clone();
        }

        public Symbol Symbol { get; }

        public override void Draw(Graphics g, PaneBase pane, float scaleFactor)
        {
            var at = Location.Transform(pane);
            if (IsClippedToChartRect && pane is GraphPane graph && !graph.Chart.Rect.Contains(at))
                return;
            Symbol.DrawSymbol(g, pane as GraphPane, (int)at.X, (int)at.Y, scaleFactor, false, null);
        }

        public override bool PointInBox(PointF pt, PaneBase pane, Graphics g, float scaleFactor)
        {
            var at = Location.Transform(pane);
            return Math.Abs(pt.X - at.X) <= Symbol.Size * scaleFactor / 2 && Math.Abs(pt.Y - at.Y) <= Symbol.Size * scaleFactor / 2;
        }

        public override void GetCoords(PaneBase pane, Graphics g, float scaleFactor, out string shape, out string coords)
        {
            var at = Location.Transform(pane);
            var r = Symbol.Size * scaleFactor / 2;
            shape = "rect";
            coords = $"{at.X - r:f0},{at.Y - r:f0},{at.X + r:f0},{at.Y + r:f0}";
        }

        object ICloneable.Clone() => new PointObj(this);
    }
}
