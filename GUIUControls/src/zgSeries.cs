using System;
using System.Drawing;
using ZedGraph;

namespace GUI.UControls
{
    /// <summary>
    /// A named, coloured curve on the pane it is made with.
    /// </summary>
    public class zgSeries
    {
        public LineItem Series { get; private set; }
        public PointPairList Points { get; private set; }

        public zgSeries(GraphPane pane, string name, Color color)
        {
            Points = new PointPairList();
            Series = pane.AddCurve(name, Points, color, SymbolType.None);
        }

        public void Append(DateTime time, double value)
        {
            Points.Add(new XDate(time), value);
        }
    }
}
