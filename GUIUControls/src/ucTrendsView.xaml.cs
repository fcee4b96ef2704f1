/*
 * Hosts a ZedGraph chart inside a WPF control through WindowsFormsHost and plots dropped signals
 * in a stack of panes, each curve on its own coloured Y axis. Live signals are sampled by a timer,
 * and historical ones are loaded in one pass. A drop or AddSignal creates the chart on first use
 * and attaches the mouse handlers. It then picks a pane and routes the object by type to
 * AddRealtimeChannel or AddHistoricalChannel, after which transparent filler axes give every pane
 * the same Y axis count. While the project client runs, a DispatcherTimer polls each entry of
 * Signals, appends its Status to the series kept in the signal's DataBag and slides the X window
 * forward. The mouse handlers share hoveredYAxis and foundPane, so a hovered Y axis can be dragged
 * or wheel-scaled on its own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;
using System.Windows.Forms.Integration;
using ZedGraph;
using GUI.Models;
using COMMON;
using COMMON.Utilites;
using System.Dynamic;
using PDA;
using Simatic;

namespace GUI.UControls
{
    /// <summary>
    /// Логика взаимодействия для ucTrendsView.xaml
    /// </summary>
    public partial class ucTrendsView
        : UserControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Raised at the end of RedrawGrid, after the rows of mainGrid have been rebuilt for its
        /// children.
        /// </summary>
        public event Action ReDrawNotification;
        /// <summary>
        /// Every series built by AddRealtimeChannel and AddHistoricalChannel is added here.
        /// </summary>
        public ObservableCollection<zgSeries> SeriesCollection = new ObservableCollection<zgSeries>();

        /// <summary>
        /// Created by InitZedgraphControl on the first drop or AddSignal and null until then, which
        /// several methods check before touching it.
        /// </summary>
        public ZedGraphControl zedGraphControl;

        /// <summary>
        /// Turning pan on applies the pan mouse setup and clears ZoomEnabled. Setting false only
        /// stores the flag, so the two setters don't recurse into each other.
        /// </summary>
        public bool PanEnabled
        {
            get
            {
                return _panEnabled;
            }
            set
            {
                if (value)
                {
                    PanEnable();
                    ZoomEnabled = false;
                }
                _panEnabled = value;
                OnPropertyChanged("PanEnabled");
            }
        }
        /// <summary>
        /// Mirror of PanEnabled. The field is written after PanEnabled = false, so when zoom is
        /// turned on the PanEnabled notification goes out first, then this one.
        /// </summary>
        public bool ZoomEnabled
        {
            get
            {
                return _zoomEnabled;
            }
            set
            {
                if (value)
                {
                    ZoomEnable();
                    PanEnabled = false;
                }

                _zoomEnabled = value;
                OnPropertyChanged("ZoomEnabled");
            }
        }


        /// <summary>
        /// Signals sampled on each timer tick; AddRealtimeChannel adds a channel here only once,
        /// however many series it feeds.
        /// </summary>
        public  ObservableCollection<SignalBase> Signals { get; set; }
        /// <summary>
        /// Grid colour used by CreateYAxis when an axis is built; changing it later does not
        /// restyle axes that already exist.
        /// </summary>
        private Color gridColor = Color.Gray;
        private Color backColor = Color.White;
        private Color crosHairColor = Color.DarkGray;

        /// <summary>
        /// Palette of colours not yet handed out. Each added channel takes and removes the first
        /// entry, so at most eleven channels ever get a curve.
        /// </summary>
        private List<Color> BrushesList { get; set; }

        public Color GridColor
        {
            get { return gridColor; }
            set { gridColor = value; }
        }
        public Color BackColor
        {
            get { return backColor; }
            set { backColor = value; }
        }
        public Color CrosHairColor
        {
            get { return crosHairColor; }
            set { crosHairColor = value; }
        }

        /// <summary>
        /// Left drag with no modifier key draws a zoom box, and both pan directions are switched
        /// off so the same button doesn't do both.
        /// </summary>
        public void ZoomEnable()
        {
            // Before the chart exists there is nothing to set; InitZedgraphControl applies the mode.
            if (zedGraphControl == null) return;
            zedGraphControl.ZoomButtons = WinForms.MouseButtons.Left;
            zedGraphControl.ZoomModifierKeys = WinForms.Keys.None;
            zedGraphControl.IsEnableZoom = true;
            zedGraphControl.IsEnableVPan = false;
            zedGraphControl.IsEnableHPan = false;
        }

        /// <summary>
        /// Counterpart of ZoomEnable: left drag with no modifier pans both axes, and box zoom is
        /// off.
        /// </summary>
        public void PanEnable()
        {
            if (zedGraphControl == null) return;
            zedGraphControl.PanButtons = WinForms.MouseButtons.Left;
            zedGraphControl.PanModifierKeys = WinForms.Keys.None;
            zedGraphControl.IsEnableZoom = false;
            zedGraphControl.IsEnableVPan = true;
            zedGraphControl.IsEnableHPan = true;
        }


        /// <summary>
        /// Called right after InitZedgraphControl creates the chart; a second call would subscribe
        /// every handler again.
        /// </summary>
        private void AttachEvents()
        {
            zedGraphControl.MouseWheel += z_MouseWheel;
            zedGraphControl.MouseUpEvent += z_MouseUpEvent;
            zedGraphControl.MouseMoveEvent += z_MouseMoveEvent;
            zedGraphControl.MouseDownEvent += z_MouseDownEvent;
        }
        /// <summary>
        /// Scales only the Y axis found under the cursor on the last mouse move. Example: with
        /// range 0 to 100, a forward step (Delta &gt; 0) gives inOutValue 5 and narrows the range
        /// to 5 to 95. A backward step (Delta of 0 or less) widens it to -5 to 105.
        /// </summary>
        private void z_MouseWheel(object sender, WinForms.MouseEventArgs e)
        {

            if (hoveredYAxis != null)
            {
                float inOut = e.Delta < 1 ? -0.05f : 0.05f;
                double inOutValue = inOut * (hoveredYAxis.Scale.Max - hoveredYAxis.Scale.Min);
                double newMin = hoveredYAxis.Scale.Min + inOutValue;
                double newMax = hoveredYAxis.Scale.Max - inOutValue;
                hoveredYAxis.Scale.Min = newMin;
                hoveredYAxis.Scale.Max = newMax;
                // foundPane was set together with hoveredYAxis in findZedGraphObject, so it is the
                // pane that owns this axis.
                foundPane.AxisChange();
                zedGraphControl.Invalidate();
            }
        }
        /// <summary>
        /// Y axis under the cursor. It is refreshed on every move without the left button and
        /// cleared on mouse up, and it drives both wheel scaling and axis dragging.
        /// </summary>
        private YAxis hoveredYAxis;
        private GraphPane foundPane;
        private bool z_MouseUpEvent(ZedGraphControl sender, WinForms.MouseEventArgs e)
        {

            // Returning false lets ZedGraph carry on with its own mouse-up handling.
            hoveredYAxis = null;
            return false;
        }

        /// <summary>
        /// Range and pixel Y captured at mouse down. Each drag step offsets from these rather than
        /// from the previous step, so small errors don't add up.
        /// </summary>
        double movedYAxisMin;
        double movedYAxisMax;
        float movedYAxisStartY;

        private bool z_MouseMoveEvent(ZedGraphControl sender, WinForms.MouseEventArgs e)
        {
            var point = e.Location;
           
            if (e.Button == WinForms.MouseButtons.Left)
            {
                if (hoveredYAxis != null)
                {
                    // Pixels are turned back into scale values by the axis itself. Example: start
                    // value 50 and current value 60 give diff 10, so the stored range 0 to 100
                    // becomes -10 to 90 and the curve follows the cursor upward.
                    double pointValue = hoveredYAxis.Scale.ReverseTransform(point.Y);
                    double startPointValue = hoveredYAxis.Scale.ReverseTransform(movedYAxisStartY);
                    double diff = pointValue - startPointValue;
                    hoveredYAxis.Scale.Min = movedYAxisMin - diff;
                    hoveredYAxis.Scale.Max = movedYAxisMax - diff;
                    sender.Invalidate();
                    // True keeps ZedGraph from also panning or zooming with this drag.
                    return true;
                }
            }
            else
            {
                // With no left button held, the hover target is looked up again on each move, so
                // hoveredYAxis is ready before a press.
                object zedObj = findZedGraphObject();
                hoveredYAxis = zedObj as YAxis;
                if (hoveredYAxis != null)
                {
                    zedGraphControl.Cursor = WinForms.Cursors.SizeNS;
                    return true;
                }
                else if (zedGraphControl.IsShowPointValues)
                {
                    zedGraphControl.Cursor = WinForms.Cursors.Cross;
                    // False lets ZedGraph go on to show its point-value tooltip over the curves.
                    return false;
                }
                else
                {
                    zedGraphControl.Cursor =  WinForms.Cursors.Default;
                }
                return true;
            }
            return false;
        }

        private bool z_MouseDownEvent(ZedGraphControl sender, WinForms.MouseEventArgs e)//Запомним , где была нажата мышка и минимум/максимум у выбранной оси
        {
            if (e.Button == WinForms.MouseButtons.Left)
            {
                if (hoveredYAxis != null)
                {
                    movedYAxisStartY = e.Location.Y;
                    movedYAxisMin = hoveredYAxis.Scale.Min;
                    movedYAxisMax = hoveredYAxis.Scale.Max;
                    // Claims the press, so ZedGraph doesn't start its own zoom or pan over an
                    // axis.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches only when no pane is passed; a non-null pane returns null. It reads the current
        /// cursor position rather than an event's, and it stores the hit pane in foundPane even
        /// when nothing is found near the point.
        /// </summary>
        private object findZedGraphObject( GraphPane pane = null)
        {
            var point = zedGraphControl.PointToClient(WinForms.Control.MousePosition);
            if (pane == null)
            {
                foundPane = zedGraphControl.MasterPane.FindPane(point);
                if (foundPane != null)
                {
                    object nearestObject;
                    int index;
                    // FindNearestObject needs a Graphics to measure axes and labels; the using
                    // block releases it.
                    using (Graphics g = zedGraphControl.CreateGraphics())
                    {
                        if (foundPane.FindNearestObject(point, g, out nearestObject, out index))
                            return nearestObject;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Registers itself in DataBridge.trendsView and becomes its own DataContext, so bindings
        /// resolve against this control's properties and command.
        /// </summary>
        public ucTrendsView()
        {
            InitializeComponent();
            DataBridge.trendsView = this;
            Signals = new ObservableCollection<SignalBase>();
            this.DataContext = this;
            InitBrushes();
            mainGrid.Drop += chart_Drop;
            mainGrid.DragEnter += chart_DragEnter;
            // Each client start builds a fresh timer ticking every TimeBaseMs (100 ms) and moves
            // every existing pane to the last five minutes.
            DataBridge.Project.ClientStarting += () =>
            {
                DateTime ct = DateTime.Now;
                CurrentTime = new XDate(ct);
                PrevTime = (XDate)(CurrentTime - TimeBaseXDate);
                timer = new DispatcherTimer();
                timer.Interval = new TimeSpan(0, 0, 0, 0, TimeBaseMs);
                timer.Start();
                timer.Tick += Timer_Tick;
                if (zedGraphControl != null)
                {
                    foreach (var pane in zedGraphControl.MasterPane.PaneList)
                    {
                        pane.XAxis.Scale.Max = new XDate(DateTime.Now);
                        pane.XAxis.Scale.Min = new XDate(DateTime.Now.AddMinutes(-5));
                    }
                }
                
                ts = new TimeSpan(0, 0, 0, 0, 300);
            };
            // Stopping also unhooks Tick, so only the timer made by the next ClientStarting feeds
            // the series.
            DataBridge.Project.ClientStoping += () =>
            {
                if (timer != null)
                {
                    timer.Stop();
                    timer.Tick -= Timer_Tick;
                }
            };
            this.Unloaded += (s, e) =>
            {
                Dispose();
            };
        }

        private void Testing()
        {
            InitZedgraphControl();
            ucGraphPane graphPane = new ucGraphPane();
            zedGraphControl.MasterPane.Add(graphPane);
            int yaxisIndex = CreateYAxis(graphPane, Color.Black, true);
            zgSeries realtimeSeries = new zgSeries(graphPane, "original", Color.Red);
            zgSeries historicalSeries = new zgSeries(graphPane, "repair", Color.Blue);
            realtimeSeries.Series.YAxisIndex = yaxisIndex;
            historicalSeries.Series.YAxisIndex = yaxisIndex;
            SeriesCollection.Add(realtimeSeries);
            SeriesCollection.Add(historicalSeries);

            FileCreator fc = new FileCreator( "ProcessData.pda");
            ChannelWriter original = fc.CreateAnalogChannel(0, 0, "Original", 0.1f);
            DateTime startTime = DateTime.Now;
            DateTime current = startTime;
            for (ulong i = 0; i < 10000000; i++)
            {
                float sinus = (float)Math.Sin(i * Math.PI / 180);
                original.WriteData(sinus);
                current = current.AddMilliseconds(100);
                realtimeSeries.Append(new XDate( current), sinus);
            }
            fc.Close();

            // тестовый read
            FileReader fr = new FileReader("ProcessData.pda");
            ChannelReader[] readers = fr.Open();
            current = fr.StartTime;

            float delta_time = 0;
            object channel_data = null;
            readers[0].Read(ref delta_time, ref channel_data);
            float[] signal_values = (float[])channel_data;
            for (int j = signal_values.Length - 1; j >= 0; j--)
            {
                float signalValue = signal_values[j];
                int t = (int)(delta_time * 1000);
                
                current = current.AddMilliseconds(1000 * delta_time);
                historicalSeries.Append(new XDate(current), signalValue);
            }

            ResetScale();
        }
        /// <summary>
        /// Each tick samples every registered signal once; a DispatcherTimer raises Tick on the UI
        /// thread.
        /// </summary>
        private void Timer_Tick(object s, EventArgs e)
        {
            foreach (SignalBase signal in Signals)
            {
                Signal_DataUpdated(signal);
            }
        }
        private void Signal_DataUpdated(object sender)
        {
            SignalBase signal = (SignalBase)sender;
            var dataseries = (List<zgSeries>)signal.DataBag;
            double status = Convert.ToDouble(signal.Status);

            Action act = () =>
            {
                DateTime ct = DateTime.Now;
                foreach (zgSeries ds in dataseries)
                {
                    ds.Append(ct, status);
                    // Runs once per series. After the first call in a tick, almost no time has
                    // passed, so the window effectively moves once per tick.
                    AcceptVisiblityRange();
                    // Drops the oldest point once a series passes 40000 points. At the 100 ms tick
                    // this keeps about 4000 s, just over 66 minutes, of live data.
                    if (ds.Points.Count > 40000)
                    {
                        ds.Points.RemoveAt(0);
                    }
                }
                UpdateGraphPane();
            };
            // Invoke runs the lambda synchronously on the control's dispatcher.
            this.Dispatcher.Invoke(act);
        }

    

        /// <summary>
        /// Интервал в следующее обновление графика
        /// </summary>
        TimeSpan ts;
        private int TimeSpanToMilliseconds(TimeSpan tspan)
        {
            return (int)ts.TotalMilliseconds;
        }
        /// <summary>
        /// Slides every pane's X window by the real time since the last call and keeps its width.
        /// XDate differences are in days, so 100 ms moves both ends by about 0.00000116. Every pane
        /// must be a ucGraphPane or the cast in the loop throws.
        /// </summary>
        private void AcceptVisiblityRange()
        {

            CurrentTime = new XDate(DateTime.Now);
            double deltaTime = CurrentTime - PrevTime;

            foreach (ucGraphPane pane in zedGraphControl.MasterPane.PaneList)
            {
                pane.XAxis.Scale.Max += deltaTime;
                pane.XAxis.Scale.Min += deltaTime;
            }

            PrevTime = CurrentTime;
        }

        /// <summary>
        /// Stops a zoom from reaching past the present: if the new X maximum lies in the future,
        /// the window shifts back and keeps its width. Example: 10:00 to 10:07 seen at 10:05
        /// becomes 09:58 to 10:05. Only the first pane is adjusted here.
        /// </summary>
        private void zedGraph_ZoomEvent(ZedGraphControl sender, ZoomState oldState, ZoomState newState)
        {
            GraphPane pane = sender.MasterPane.PaneList[0];
            XDate dt = new XDate(DateTime.Now);
            if (pane.XAxis.Scale.Max > dt)
            {
                double diff = pane.XAxis.Scale.Max - pane.XAxis.Scale.Min;
                pane.XAxis.Scale.Max = dt;
                pane.XAxis.Scale.Min = dt - diff;
            }
        }

        /// <summary>
        /// Builds the chart only while mainGrid is empty, so once the host or any other child is
        /// there a call does nothing.
        /// </summary>
        private void InitZedgraphControl()
        {
            if (mainGrid.Children.Count == 0)
            {
                WindowsFormsHost host = new WindowsFormsHost();
                mainGrid.Children.Add(host);
                zedGraphControl = new ZedGraphControl();
                host.Child = zedGraphControl;
                MasterPane master = zedGraphControl.MasterPane;
                // Zooming or panning one pane moves the X axes of all panes together.
                zedGraphControl.IsSynchronizeXAxes = true;
                zedGraphControl.PanButtons = WinForms.MouseButtons.Left;
                zedGraphControl.PanModifierKeys = WinForms.Keys.None;
                zedGraphControl.ZoomButtons = WinForms.MouseButtons.Left;
                // By default box zoom needs Shift with the left button, while a plain left drag
                // pans; ZoomEnable later removes the Shift requirement.
                zedGraphControl.ZoomModifierKeys = WinForms.Keys.Shift;
                // The chart starts with no panes; they come only from drops and AddSignal.
                master.PaneList.Clear();
                using (Graphics g = zedGraphControl.CreateGraphics())
                {
                    master.SetLayout(g, PaneLayout.ExplicitCol12);
                }
                // A mode turned on before the chart existed takes effect now.
                if (ZoomEnabled) ZoomEnable();
                if (PanEnabled) PanEnable();
            }
        }

        private void chart_Drop(object sender, DragEventArgs e)
        {
            // The first drop creates the chart and hooks the mouse handlers.
            if (zedGraphControl == null)
            {
                InitZedgraphControl();
                AttachEvents();
            }
            // The pane under the cursor receives the signal. Dropping outside every pane appends a
            // new pane and lays the panes out again.
            System.Drawing.Point p = zedGraphControl.PointToClient(WinForms.Control.MousePosition);
            // FindPane returns null outside every pane, and any pane it does return must be a
            // ucGraphPane for this cast.
            ucGraphPane pane = (ucGraphPane)zedGraphControl.MasterPane.FindPane(p);
            if (pane == null)
            {
                pane = new ucGraphPane();
                zedGraphControl.MasterPane.PaneList.Add(pane);
                using (Graphics g = zedGraphControl.CreateGraphics())
                {
                    zedGraphControl.MasterPane.SetLayout(g, PaneLayout.ExplicitCol12);
                }
            }

            // Clearing MovableSignal after use means a later drop with no new value passes null,
            // which matches neither branch of AddSignal.
            var signal = DataBridge.MovableSignal;
            AddSignal(signal, pane);
            DataBridge.MovableSignal = null;
        }

        /// <summary>
        /// The Move effect is offered only while mainGrid has no children; after that the effect is
        /// left as it came in.
        /// </summary>
        private void chart_DragEnter(object sender, DragEventArgs e)
        {
            if (mainGrid.Children.Count == 0)
            {
                e.Effects = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Adds a Y axis to the pane and returns its index for a curve's YAxisIndex.
        /// Color.Transparent marks a filler axis and also hides its tics, while a real axis gets
        /// black tics and labels in its curve colour.
        /// </summary>
        private int CreateYAxis(ucGraphPane pane, Color color, bool GridIsVisible)
        {
            Color inv_Color = color == Color.Transparent ? Color.Transparent : Color.Black;
            int yAxisIndex = pane.AddYAxis("");
            YAxis yAxis = pane.YAxisList[yAxisIndex];
            yAxis.Color = color;
            yAxis.Title = new AxisLabel("", "Times New Roman", 12, inv_Color, false, false, false);
            yAxis.Scale.FontSpec.Size = 8;
            yAxis.Scale.FontSpec.Angle = 180;
            yAxis.Scale.FontSpec.FontColor = color;
            // Turns off the automatic magnitude factor, so tick labels show plain values instead
            // of scaled numbers with a power-of-ten note.
            yAxis.Scale.MagAuto = false;
            yAxis.Title.FontSpec.FontColor = color;
            yAxis.Title.FontSpec.Family = "Times New Roman";
            yAxis.Scale.IsVisible = true;
            yAxis.MinorTic.Color = inv_Color;
            yAxis.MajorTic.Color = inv_Color;
            // Only the first axis on a pane draws the major grid, so stacked axes don't lay
            // several grids over each other.
            yAxis.MajorGrid.IsVisible = GridIsVisible;
            yAxis.MajorGrid.Color = GridColor;
            yAxis.MajorGrid.PenWidth = 0.2f;
            yAxis.Color = color;
            yAxis.MajorGrid.DashOn = 2;
            yAxis.MajorGrid.DashOff = 2;
            yAxis.MinorGrid.IsVisible = false;
            yAxis.MinorGrid.Color = GridColor;
            yAxis.MinorGrid.PenWidth = 0.1f;
            yAxis.MinorGrid.DashOn = 1;
            yAxis.MinorGrid.DashOff = 0;
            return yAxisIndex;
        }


        /// <summary>
        /// Returns without adding anything once the palette is empty. Point i is placed at
        /// StartTime plus i times TimeBase; with a 100 ms base, point i = 3 sits at StartTime + 300
        /// ms.
        /// </summary>
        private void AddHistoricalChannel(ucGraphPane pane, HistoricalChannel channel)
        {
            if (BrushesList.Count == 0)
            {
                return;
            }
            Color color = BrushesList[0];
            BrushesList.RemoveAt(0);
            // A pane without curves yet gets the grid on this axis.
            bool GraphGridIsVisible = pane.CurveList.Count == 0;
            int yaxisIndex = CreateYAxis(pane, color, GraphGridIsVisible);
            var points = channel.Points;

            var ds = new zgSeries(pane, channel.Name, color);
            ds.Series.YAxisIndex = yaxisIndex;
            SeriesCollection.Add(ds);

            for (int i = 0; i < points.Length; i++)
            {
                long delta_ticks = channel.TimeBase.Ticks * i;
                DateTime dt_current = new XDate(channel.StartTime + new TimeSpan(delta_ticks));

                var value = points[i];
                ds.Append(dt_current, value);
            }
            // Switches all axes back to auto scaling so the new data is framed.
            ResetScale();
        }

        /// <summary>
        /// Works like AddHistoricalChannel, but the series starts empty and is filled by the timer
        /// through the signal's DataBag.
        /// </summary>
        private void AddRealtimeChannel(ucGraphPane pane, SignalBase channel)
        {
            if (BrushesList.Count == 0)
            {
                return;
            }
            Color color = BrushesList[0];
            BrushesList.RemoveAt(0);

            bool GraphGridIsVisible = pane.CurveList.Count == 0;
            int yaxisIndex = CreateYAxis(pane, color, GraphGridIsVisible);
            var ds = new zgSeries(pane, channel.FullName, color);
            ds.Series.YAxisIndex = yaxisIndex;
            SeriesCollection.Add(ds);
            // DataBag is created on first use. Dropping the same signal again adds another series
            // to its list, and each tick appends to all of them.
            if (channel.DataBag == null)
            {
                channel.DataBag = new List<zgSeries>();
            }

            var dataSeries = (List<zgSeries>)channel.DataBag;
            dataSeries.Add(ds);
            // Being in Signals is what makes the timer poll this channel, once however often it
            // was dropped.
            if (!Signals.Contains(channel)) Signals.Add(channel);
            ResetScale();
        }

        /// <summary>
        /// Routes by runtime type. An object that is neither type still has its filler axes rebuilt
        /// and the chart redrawn.
        /// </summary>
        public void AddSignal(object signal, ucGraphPane pane)
        {
            if (signal is SignalBase)
            {
                SignalBase channel = (SignalBase)signal;
                AddRealtimeChannel(pane, channel);
            }
            else if (signal is HistoricalChannel)
            {
                HistoricalChannel channel = (HistoricalChannel)signal;
                AddHistoricalChannel(pane, channel);
            }
            // Fillers are rebuilt after each add, because the new axis may raise the highest
            // per-pane axis count.
            CreateHiddenYAxes();
            // AxisChange recomputes auto ranges before the repaint, and Refresh paints at once
            // instead of waiting for the message loop.
            zedGraphControl.AxisChange();
            zedGraphControl.Invalidate();
            zedGraphControl.Refresh();
        }

        /// <summary>
        /// Puts the signal on a new pane of its own, unlike a drop, which reuses the pane under the
        /// cursor. Afterwards every pane's X range is set to the last five minutes.
        /// </summary>
        public void AddSignal(object signal)
        {
            if (zedGraphControl == null)
            {
                InitZedgraphControl();
                AttachEvents();
            }
            ucGraphPane pane = new ucGraphPane();
            zedGraphControl.MasterPane.Add(pane);

            AddSignal(signal, pane);

            using (Graphics g = zedGraphControl.CreateGraphics())
            {
                MasterPane master = zedGraphControl.MasterPane;
                master.SetLayout(g, PaneLayout.ExplicitCol12);
            }

            for (int i = 0; i < zedGraphControl.MasterPane.PaneList.Count; i++)
            {
                GraphPane pane1 = zedGraphControl.MasterPane.PaneList[i];
                pane1.XAxis.Scale.IsVisible = true;
                XDate currTime = new XDate(DateTime.Now);
                XDate prevTime = new XDate(DateTime.Now.AddMinutes(-5));

                pane1.XAxis.Scale.Min = prevTime;
                pane1.XAxis.Scale.Max = currTime;
            }

            UpdateGraphPane();
        }

        /// <summary>
        /// Returns the largest Y axis count over all panes, minus the primary axis each pane has.
        /// Example: panes with 3 and 2 axes give 2. With no panes the result is -1.
        /// </summary>
        private int GetMaxYAxisInPanes()
        {
            int res = 0;
            var panelist = zedGraphControl.MasterPane.PaneList;
            for (int i = 0; i < panelist.Count; i++)
            {
                GraphPane pane = panelist[i];
                res = Math.Max(pane.YAxisList.Count, res);
            }
            return res - 1;//В каждом графике есть основная ось
        }

        private void CreateHiddenYAxes()
        {
            RemoveHiddenYAxes();//Необходимо удалить старые оси, вместо того чтобы 
            var masterPane = zedGraphControl.MasterPane;
            int highestYAxisCount = GetMaxYAxisInPanes();

            // Each pane ends with the same number of Y axes. Example: if the highest count is 2
            // and a pane holds its primary axis plus one real axis, fillerCount is 2 - 1 = 1 and
            // one transparent axis is added.
            foreach (ucGraphPane pane in masterPane.PaneList)
            {
                int fillerCount = highestYAxisCount - (pane.YAxisList.Count - 1); //-1 потому как в каждом графике есть главная ось
                for (int i = 0; i < fillerCount; i++)
                {
                    CreateYAxis(pane, Color.Transparent, false);
                }
            }
        }
        /// <summary>
        /// Filler axes are found only by their Transparent colour, so a real axis must never be
        /// given Color.Transparent or it is deleted here. Each curve is pointed again at its own
        /// axis, whose index shifts when fillers before it go.
        /// </summary>
        private void RemoveHiddenYAxes()
        {
            var masterPane = zedGraphControl.MasterPane;
            foreach (ucGraphPane pane in masterPane.PaneList)
            {
                var yAxis = pane.YAxisList;
                // Axes are captured as objects before RemoveAll so that IndexOf can find each
                // one's new position. Example: real axes at 0 and 2 with a filler at 1 end up at 0
                // and 1.
                var curveAxes = pane.CurveList.Select(curve => yAxis[curve.YAxisIndex]).ToList();
                yAxis.RemoveAll(item => item.Color == Color.Transparent);
                for (int i = 0; i < curveAxes.Count; i++) pane.CurveList[i].YAxisIndex = yAxis.IndexOf(curveAxes[i]);
            }
        }
        /// <summary>
        /// Adds any UI element as a new row of mainGrid. Once the grid has a child,
        /// InitZedgraphControl and chart_DragEnter treat it as occupied.
        /// </summary>
        public void AddChart(object ucChart)
        {
            mainGrid.Children.Add((UIElement)ucChart);
            RedrawGrid();
        }

        /// <summary>
        /// Rebuilds one equal star-height row per child, in child order, then fires
        /// ReDrawNotification.
        /// </summary>
        public void RedrawGrid()
        {
            mainGrid.RowDefinitions.Clear();

            for (int i = 0; i < mainGrid.Children.Count; i++)
            {
                RowDefinition rd = new RowDefinition();
                mainGrid.RowDefinitions.Add(rd);
                Grid.SetRow(mainGrid.Children[i], i);
            }
            ReDrawNotification?.Invoke();
        }
        /// <summary>
        /// Only the auto flags are set here. The actual ranges are computed by AxisChange in
        /// UpdateGraphPane. Before the chart exists there is nothing to reset.
        /// </summary>
        public void ResetScale()
        {
            if (zedGraphControl == null) return;
            foreach (GraphPane graph in zedGraphControl.MasterPane.PaneList)
            {
                graph.XAxis.Scale.MinAuto = true;
                graph.XAxis.Scale.MaxAuto = true;
                foreach (var item in graph.YAxisList)
                {
                    item.Scale.MinAuto = true;
                    item.Scale.MaxAuto = true;
                }
            }
            UpdateGraphPane();
        }
        /// <summary>
        /// Shows X labels only on the bottom pane, the last one in PaneList, then recomputes and
        /// repaints. If the chart doesn't exist yet or has no panes, the exception is caught and
        /// nothing changes.
        /// </summary>
        private void UpdateGraphPane()
        {
            try
            {
                var Panelist = zedGraphControl.MasterPane.PaneList;
                for(int i=0;i< Panelist.Count;i++) 
                {
                    GraphPane pane = Panelist[i];
                    pane.XAxis.Scale.IsVisible = false;
                }
                GraphPane lastPane = Panelist[Panelist.Count-1];
                lastPane.XAxis.Scale.IsVisible = true;


                zedGraphControl.AxisChange();
                zedGraphControl.Invalidate();
                zedGraphControl.Refresh();
            }
            catch (Exception)
            {
            }
        }

        #region commands

        //reset the axes scales to their default values
        public ICommand SetScaleDefaultCMD
        {
            get
            {
                // A new DelegateCommand is built on every read, and it only runs ResetScale.
                return new DelegateCommand(obj =>
                {
                    ResetScale();
                });
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property)//Оповещение ViewModel его изменения
        {
            // Raised for PanEnabled and ZoomEnabled; the colour properties don't notify.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        private void InitBrushes()
        {
            // Eleven colours handed out in this order, so the first channel gets Blue and the
            // second Red.
            BrushesList = new List<Color>()
                { Color.Blue,
                    Color.Red,
                    Color.Green,
                    Color.Violet,
                    Color.DarkOrange,
                    Color.LightGreen,
                    Color.FromArgb(255, 102, 102, 102),
                    Color.FromArgb(255, 0, 255, 102),
                    Color.FromArgb(255, 204, 255, 51),
                    Color.FromArgb(255, 51, 102, 102),
                    Color.FromArgb(255, 204, 0, 102)
                };
        }

        #region private attributes
        /// <summary>
        /// Timer interval in milliseconds. It is read when ClientStarting builds the timer, so a
        /// change takes effect at the next start.
        /// </summary>
        private int TimeBaseMs = 100;//конфиг
        private XDate TimeBaseXDate;
        /// <summary>
        /// CurrentTime and PrevTime bracket the last window slide in AcceptVisiblityRange, and
        /// ClientStarting seeds them.
        /// </summary>
        private XDate CurrentTime;
        private XDate PrevTime;
        /// <summary>
        /// Replaced on each client start and stopped on client stop.
        /// </summary>
        private DispatcherTimer timer; 
        private DateTime lt;
        private bool _panEnabled;
        private bool _zoomEnabled;


        public void Dispose()
        {
        }
        #endregion
    }
}
