/*
 * A ZedGraph pane preset for time plots. The X axis shows dates with two-line day/time labels and
 * a dashed major grid, the Y axis labels and tics are made transparent, the legend sits at the top
 * and the title is hidden. InitPane runs once from the constructor and reads GridColor and
 * BackColor only then. Their setters only store the value, so changing them later does not restyle
 * the pane. Signals starts as an empty collection.
 */
using COMMON;
using GUI.Models;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using ZedGraph;

namespace GUI.UControls
{
    public class ucGraphPane : GraphPane
    {
        public ObservableCollection<SignalBase> Signals
        {
            get;
            set;
        }

        private Color gridColor = Color.Gray;

        public Color GridColor
        {
            get => gridColor;
            set => gridColor = value;
        }

        private Color backColor = Color.White;

        public Color BackColor
        {
            get => backColor;
            set => backColor = value;
        }

        public ucGraphPane() : base()
        {
            InitPane();

            Signals = new ObservableCollection<SignalBase>();

        }


        private void InitPane()
        {
            Legend.IsVisible = true;
            // Position is set again below to Top, and that later value is the one that holds.
            Legend.Position = LegendPos.Float;
            Legend.Border.Color = Color.Transparent;
            Legend.Fill.Color = Color.Red;
            Legend.Position = LegendPos.Top;
            Legend.FontSpec.Family = "Tahoma";
            Legend.FontSpec.Size = 10;

            // Font sizes stay fixed instead of scaling with the pane size.
            IsFontsScaled = false;

            IsBoundedRanges = true;

            XAxis.Scale.FontSpec.Angle = 0;
            Chart.Border.Color = GridColor;

            this.Border.Color = Color.Transparent;
            // Задаем титры осей
            XAxis.Title = new AxisLabel("", "Times New Roman", 12, Color.Blue, false, false, false);
            XAxis.Scale.FontSpec.Size = 8;
            XAxis.Scale.FontSpec.FontColor = GridColor;
            XAxis.Title.FontSpec.FontColor = GridColor;
            XAxis.MinorTic.Color = GridColor;
            XAxis.MajorTic.Color = GridColor;
            // A Date axis treats X values as ZedGraph XDate numbers. The format puts
            // day.month.year on the first line and the time on the second.
            XAxis.Type = AxisType.Date;
            XAxis.Scale.Format = "dd.MM.yyyy\nHH:mm:ss";
            XAxis.Scale.Align = AlignP.Center;

            



            // Задаем титры осей
            YAxis.Title = new AxisLabel("", "Times New Roman", 12, Color.Transparent, false, false, false);
            // The Y scale is hidden through a 1-point font and transparent colours rather than by
            // turning the axis off.
            YAxis.Scale.FontSpec.Size = 1;
            YAxis.Scale.FontSpec.FontColor = Color.Transparent;
            YAxis.Title.FontSpec.FontColor = Color.Transparent;
            YAxis.MinorTic.Color = Color.Transparent;
            YAxis.MajorTic.Color = Color.Transparent;





            this.Title.IsVisible = false;


            this.IsBoundedRanges = true;


            // Задаем свойства сетки
            this.XAxis.MajorGrid.IsVisible = true;

            this.XAxis.MajorGrid.Color =GridColor;
            this.XAxis.MajorGrid.PenWidth = 0.2f;
            // Grid lines are drawn as 2 units on and 2 off.
            this.XAxis.MajorGrid.DashOn = 2;
            this.XAxis.MajorGrid.DashOff = 2;

            this.XAxis.MinorGrid.IsVisible = false;
            this.XAxis.MinorGrid.Color = GridColor;
            this.XAxis.MinorGrid.PenWidth = 0.1f;
            this.XAxis.MinorGrid.DashOn = 2;
            this.XAxis.MinorGrid.DashOff = 2;
            
            

            XAxis.Color = GridColor;

            
            Fill = new Fill(BackColor);

            Margin.Right = 5;
            Margin.Left = 10;

            // The pane and the chart share this single Fill object, so later changes to its
            // properties affect both.
            Chart.Fill = Fill;

            



        }

        public void AddSignal()
        {

        }

    }


}
