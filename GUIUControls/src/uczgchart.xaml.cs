using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;
using ZedGraph;
using COMMON;
using GUI.Models;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using GUI;
using System.Windows.Media.Animation;
using System.Security.Cryptography.X509Certificates;
using Color = System.Drawing.Color;

namespace GUI.UControls
{
    /// <summary>
    /// Interaction logic for ucZgChart.xaml
    /// </summary>
    public partial class ucZgChart : UserControl
    {
        /// <summary>
        /// Назначает сигналам определенные цвета
        /// </summary>
        private List<System.Drawing.Color> BrushesList { get; set; }

        /// <summary>
        /// Цвет сетки в дочерних графиках
        /// </summary>
        public System.Drawing.Color GridColor 
        {
            get { return gridColor; }
            // Each colour setter reapplies the whole pane style through InitPane. The field is
            // assigned first because InitPane reads it through the property.
            set { gridColor = value; InitPane(); }
        }

        /// <summary>
        /// Цвет фона в дочерних графиках
        /// </summary>
        public System.Drawing.Color BackColor
        {
            get { return backColor; }
            set { backColor = value; InitPane(); }
        }

        /// <summary>
        /// Цвет указателя в дочерних графиках
        /// </summary>
        public System.Drawing.Color CrosHairColor 
        {
            get { return crosHairColor; }
            set { crosHairColor = value; InitPane(); }
        }

        /// <summary>
        /// Этот список хранит коллекцию сигналов графика
        /// </summary>
        public ObservableCollection<SignalBase> Signals { get; set; }


        /// <summary>
        /// Возращает 1-ый сигнал. Нужно для свойства групп сигналов
        /// </summary>
        public SignalBase FirstSignal
        {
            get
            {
                // Null on an empty chart; callers must handle it.
                if (Signals.Count == 0)
                {
                    return null;
                }
                else
                    return Signals[0];
            }
        }

        /// <summary>
        /// One entry per added channel, real-time or historical, in the order added.
        /// </summary>
        public ObservableCollection<zgSeries> SeriesCollection = new ObservableCollection<zgSeries>();

        private System.Windows.Threading.DispatcherTimer timer;

        /// <summary>
        /// This chart's series of each real-time signal; a signal on several charts has one on each.
        /// </summary>
        private Dictionary<SignalBase, zgSeries> seriesOfSignal = new Dictionary<SignalBase, zgSeries>();

        /// <summary>
        /// The handlers this chart gave the project, taken off again when it closes.
        /// </summary>
        private Action clientStarting, clientStoping;

        private ucTrendsView ucTrendsView;

        private YAxis hoveredYAxis;
        private GraphPane foundPane;

        private double movedYAxisMin;
        private double movedYAxisMax;
        private float movedYAxisStartY;

        private Color gridColor = System.Drawing.Color.Black;
        private Color backColor = System.Drawing.Color.White;
        private Color crosHairColor = System.Drawing.Color.DarkGray;

        private ZedGraphControl zedGraph = new ZedGraphControl();

        /// <summary>
        /// Конструктор для дочернего графика
        /// </summary>
        /// <param name="trendView">Представление графиков/тренда</param>
        public ucZgChart(ucTrendsView trendView)
        {
            // Инициализируем компонент
            InitializeComponent();

            // Инициализируем графическую панель
            System.Windows.Forms.Panel control = new System.Windows.Forms.Panel();
            control.Controls.Add(zedGraph);
            wfhost.Child = control;
            AttachEvents();

            // Текущий вид графиков
            this.ucTrendsView = trendView;

            // Устанавливаем связь
            this.DataContext = this;

            // Инициализируем кисти для графика
            InitBrushes();

            // Инициализируем вид графика
            InitPane();

            // Задаем коллекцию сигналов
            Signals = new ObservableCollection<SignalBase>();

            // Если клиент запущен, то запускаем визуализацию
            if (DataBridge.Project.IsRun)
            {
                // Задаем таймер, чтобы рисовать сигналы через определенное время
                timer = new System.Windows.Threading.DispatcherTimer();
                // Every real-time signal gets a new point on each 10 ms tick even when its value
                // has not changed, which keeps the line running up to the current time.
                timer.Interval = new TimeSpan(0, 0, 0, 0, 10);
                timer.Start();
                timer.Tick += Timer_Tick;
            }

            // Each client start creates a fresh timer; ClientStoping stops the current one and
            // removes its Tick handler.
            DataBridge.Project.ClientStarting += clientStarting = () =>
                {
                    // Задаем таймер, чтобы рисовать сигналы через определенное время
                    timer = new System.Windows.Threading.DispatcherTimer();
                    timer.Interval = new TimeSpan(0, 0, 0, 0, 10);
                    timer.Start();
                    timer.Tick += Timer_Tick;
                };

            DataBridge.Project.ClientStoping += clientStoping = () =>
                {
                    // timer is null if the client was never running while this chart existed.
                    if (timer != null)
                    {
                        timer.Stop();
                        timer.Tick -= Timer_Tick;
                    }
                };

            // Подписываемся на редактирование дочерних представления трендов
            this.ucTrendsView.ReDrawNotification += UcTrendsView_RedrawNotification;

            // Включаем возможность масштабирования
            if (this.ucTrendsView.ZoomEnabled)
            {
                ZoomEnable();
            }
            // Both modes use the left button. PanEnabled runs after ZoomEnable and turns zoom off,
            // so with both options set, panning wins. Both run after InitPane, so they override
            // the Shift zoom modifier set there.
            if (this.ucTrendsView.PanEnabled)
            {
                PanEnabled();
            }

            this.AllowDrop = true;
            this.Drop += zgChart_Drop;
            this.DragEnter += zgChart_DragEnter;

            // Double click for show form property
            zedGraph.MouseDoubleClick += (s, e) => 
            { 
                new FormProperty(zedGraph.GraphPane); 
            }; 
        }

        /// <summary>
        /// Не удалять. Должна быть, т.к. неочевидный вызов
        /// </summary>
        void UcTrendsView_RedrawNotification()
        {

        }

        /// <summary>
        /// Этот метод вызывается каждый тик таймера. Нужен для отрисовки линии
        /// </summary>
        /// <param name="s">Отправитель события Tick</param>
        /// <param name="e">Аргументы</param>
        void Timer_Tick(object s, EventArgs e)
        {
            foreach (var signal in Signals)
            {
                Signal_DataUpdated(signal);
            }
        }

        /// <summary>
        /// Устанавливает возможность перемещения вправо/влево
        /// </summary>
        public void PanEnabled()
        {
            // Pan and zoom share the left button, so enabling one disables the other.
            zedGraph.PanButtons = System.Windows.Forms.MouseButtons.Left;
            zedGraph.PanModifierKeys = System.Windows.Forms.Keys.None;
            zedGraph.IsEnableZoom = false;
            zedGraph.IsEnableVPan = true;
            zedGraph.IsEnableHPan = true;
        }

        /// <summary>
        /// Устанавливает возможность масштабирования
        /// </summary>
        public void ZoomEnable()
        {
            zedGraph.ZoomButtons = System.Windows.Forms.MouseButtons.Left;
            zedGraph.ZoomModifierKeys = System.Windows.Forms.Keys.None;
            zedGraph.IsEnableZoom = true;
            zedGraph.IsEnableVPan = false;
            zedGraph.IsEnableHPan = false;
        }

        /// <summary>
        /// Прикрепляет события к графику. Включается прокрутка колеса
        /// </summary>
        private void AttachEvents()
        {
            // These handlers return bool to ZedGraph: true stops its default processing of that
            // event, false lets it continue.
            zedGraph.MouseWheel += z_MouseWheel;
            zedGraph.MouseUpEvent += z_MouseUpEvent;
            zedGraph.MouseMoveEvent += z_MouseMoveEvent;
            zedGraph.MouseDownEvent += z_MouseDownEvent;
        }

        /// <summary>
        /// Действие при движении колесиком мыши
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Аргументы события</param>
        void z_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (hoveredYAxis != null)
            {
                // A negative or zero Delta gives -0.05 and widens the range; a positive Delta
                // narrows it. Each notch moves both ends by 5% of the span: Min 0, Max 100 becomes
                // 5..95 on a positive notch and -5..105 on a negative one.
                var step = e.Delta < 1 ? -0.05f : 0.05f;
                var newMinShift = step * (hoveredYAxis.Scale.Max - hoveredYAxis.Scale.Min);
                var newMin = hoveredYAxis.Scale.Min + newMinShift;
                var newMax = hoveredYAxis.Scale.Max - newMinShift;

                hoveredYAxis.Scale.Min = newMin;
                hoveredYAxis.Scale.Max = newMax;

                // foundPane comes from the last hover hit-test in findZedGraphObject, so the wheel
                // acts only after a mouse move has located an axis.
                foundPane.AxisChange();
                zedGraph.Invalidate();
            }
        }

        /// <summary>
        /// Действие при событии отпускания клавиши мыши
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Аргументы события</param>
        /// <returns>True/False</returns>
        private bool z_MouseUpEvent(ZedGraphControl sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Clearing the axis ends any drag; the next move with no button pressed hit-tests
            // again.
            hoveredYAxis = null;
            return false;
        }

        /// <summary>
        /// Действие при событии движения мышью
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Аргументы события</param>
        /// <returns>True/False</returns>
        private bool z_MouseMoveEvent(ZedGraphControl sender, System.Windows.Forms.MouseEventArgs e)
        {
            var mousePt = e.Location;

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Если курсор над осью
                if (hoveredYAxis != null)
                {
                    // Перетаскивание оси
                    double change = hoveredYAxis.Scale.ReverseTransform(mousePt.Y) - hoveredYAxis.Scale.ReverseTransform(movedYAxisStartY);
                    // The shift is applied to the range saved at mouse-down, not to the previous
                    // move's range. Screen Y grows downward, so dragging down by a distance worth
                    // 10 units gives change = -10 and turns 0..100 into 10..110, moving the data
                    // down with the cursor.
                    hoveredYAxis.Scale.Min = movedYAxisMin - change;
                    hoveredYAxis.Scale.Max = movedYAxisMax - change;

                    sender.Invalidate();
                    // Returning true tells ZedGraph the event is handled, so its own pan or zoom
                    // does not also act on the drag.
                    return true;
                }
            }
            else
            {
                // Определяем ось по наведению
                object nearestObj = findZedGraphObject();

                // Hover detection runs only while no button is pressed, so the axis stays selected
                // for the whole drag even if the cursor leaves it.
                hoveredYAxis = nearestObj as YAxis;
                if (hoveredYAxis != null)
                {
                    // Курсор наведен на ось
                    zedGraph.Cursor = System.Windows.Forms.Cursors.SizeNS;
                    return true;
                }
                else
                {
                    if (zedGraph.IsShowPointValues)
                    {
                        // Курсор внутри графика
                        zedGraph.Cursor = System.Windows.Forms.Cursors.Cross;
                        // Returning false lets ZedGraph continue with its default handling, which
                        // shows the point-value tooltips.
                        return false;
                    }
                    else
                    {
                        zedGraph.Cursor = System.Windows.Forms.Cursors.Default;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Действие при событии нажатия клавиши мыши
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Аргументы события</param>
        /// <returns>True/False</returns>
        private bool z_MouseDownEvent(ZedGraphControl sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Если курсор над осью
                if (hoveredYAxis != null)
                {
                    // Start position and range are captured only when the press lands on a hovered
                    // axis; z_MouseMoveEvent measures the drag from these values.
                    movedYAxisStartY = e.Location.Y;
                    movedYAxisMin = hoveredYAxis.Scale.Min;
                    movedYAxisMax = hoveredYAxis.Scale.Max;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Определяет объект графика по позиции курсора
        /// </summary>
        /// <param name="pane">Рабочая область (по умолчанию не задана)</param>
        /// <returns>Объект</returns>
        private object findZedGraphObject(GraphPane pane = null)
        {
            // The position is read from the global cursor and converted, because this method
            // receives no event arguments.
            System.Drawing.Point mousePt = zedGraph.PointToClient(System.Windows.Forms.Control.MousePosition);

            // When a pane is passed, no search is made and null is returned; only the call without
            // arguments finds objects.
            if (pane == null)
            {
                // foundPane is kept as a field for z_MouseWheel, which calls AxisChange on it.
                foundPane = zedGraph.MasterPane.FindPane(mousePt);

                if (foundPane != null)
                {
                    int index;
                    object obj;
                    using (Graphics g = zedGraph.CreateGraphics())
                    {
                        if (foundPane.FindNearestObject(mousePt, g, out obj, out index))
                            return obj;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Действие для закрытия графика
        /// </summary>
        public event Action AfterDeletionEvent;

        /// <summary>
        /// Сокращенная переменная для обращения к графику
        /// </summary>
        private GraphPane pane
        {
            get
            {
                return zedGraph.GraphPane;
            }
        }

        /// <summary>
        /// Инициализирует кисти для графика
        /// </summary>
        private void InitBrushes()
        {
            // Five colours, handed out in order and removed when used, so a chart holds at most
            // five channels; further additions return without adding anything.
            BrushesList = new List<Color>() { Color.Blue, Color.Red, Color.Green, Color.Violet, Color.DarkOrange };
        }

        /// <summary>
        /// Создает ось для графика
        /// </summary>
        /// <param name="color">Цвет линии сигнала</param>
        /// <param name="IsGridVisible">Показывать ли сетку</param>
        /// <returns>Целое число для индекса оси сигнала</returns>
        private int CreateYAxis(Color color, bool IsGridVisible)
        {
            // AddYAxis returns the index of the new axis in YAxisList, which is what the curve's
            // YAxisIndex needs.
            var yAxis = pane.AddYAxis("");
            YAxis myAxis = pane.YAxisList[yAxis];
            myAxis.Color = color;
            // Subtitle
            myAxis.Title = new AxisLabel("", "Times New Roman", 12, Color.Black, false, false, false);
            // Scale Font
            myAxis.Scale.FontSpec.Size = 12;
            myAxis.Scale.FontSpec.Angle = 180;
            myAxis.Scale.FontSpec.FontColor = color;
            // With MagAuto off, labels show full values instead of a shared power-of-ten
            // multiplier.
            myAxis.Scale.MagAuto = false;
            // Axis label
            myAxis.Title.FontSpec.FontColor = color;
            myAxis.Title.FontSpec.Family = "Times New Roman";
            // Visible
            myAxis.Scale.IsVisible = true;
            // Axis Grid Color
            myAxis.MinorTic.Color = color;
            myAxis.MajorTic.Color = color;

            // Major Grid
            myAxis.MajorGrid.IsVisible = IsGridVisible;
            // InitPane restyles only the X axis and the default Y axis, so axes created here keep
            // the grid colour they were given at creation.
            myAxis.MajorGrid.Color = GridColor;
            myAxis.MajorGrid.PenWidth = 0.2F;
            myAxis.Color = color;
            myAxis.MajorGrid.DashOn = 10.0F;
            // DashOff 0 leaves no gap, so the grid line is drawn solid.
            myAxis.MajorGrid.DashOff = 0.0F;

            // Minor Grid
            myAxis.MinorGrid.IsVisible = IsGridVisible;
            myAxis.MinorGrid.Color = GridColor;
            myAxis.MinorGrid.PenWidth = 0.1F;
            myAxis.MinorGrid.DashOn = 1.0F;
            myAxis.MinorGrid.DashOff = 0.0F;

            return yAxis;
        }

        /// <summary>
        /// Инициализирует вид графика
        /// </summary>
        private void InitPane()
        {
            // Mouse Events
            zedGraph.MouseMove += (s, e) =>
                {
                };
            zedGraph.ZoomEvent += (zgControl, oldState, newState) =>
                {
                };
            zedGraph.MouseClick += (s, e) =>
                {
                };

            // Editing
            zedGraph.IsEnableHEdit = false;
            zedGraph.IsEnableVEdit = false;

            // LEGEND
            pane.Legend.IsVisible = true;
            pane.Legend.Position = LegendPos.Float;
            pane.Legend.Border.Color = System.Drawing.Color.Transparent;
            pane.Legend.Position = LegendPos.Left;
            pane.Legend.FontSpec.Family = "Tahoma";
            pane.Legend.FontSpec.Size = 12;

            // PANE
            pane.IsFontsScaled = false;
            // Auto-scaled Y ranges consider only points inside the current X range.
            pane.IsBoundedRanges = true;

            // PANNING
            zedGraph.PanButtons = System.Windows.Forms.MouseButtons.Left;
            zedGraph.PanModifierKeys = System.Windows.Forms.Keys.None;

            // ZOOMING
            zedGraph.ZoomButtons = System.Windows.Forms.MouseButtons.Left;
            // Zooming requires Shift unless ZoomEnable later clears the modifier.
            zedGraph.ZoomModifierKeys = System.Windows.Forms.Keys.Shift;

            pane.XAxis.Scale.FontSpec.Angle = 0;
            pane.Chart.Border.Color = GridColor;

            // XAXIS
            pane.XAxis.Title = new AxisLabel("", "Times New Roman", 12, Color.Blue, false, false, false);
            pane.XAxis.Scale.FontSpec.Size = 12;
            pane.XAxis.Scale.FontSpec.FontColor = GridColor;
            pane.XAxis.Title.FontSpec.FontColor = GridColor;
            pane.XAxis.MinorTic.Color = GridColor;
            pane.XAxis.MajorTic.Color = GridColor;
            pane.XAxis.Type = AxisType.Date;
            // Two-line label, with the date above and the time below.
            pane.XAxis.Scale.Format = "dd.MM.yyyy\nHH:mm:ss";
            pane.XAxis.Scale.Align = AlignP.Center;

            // YAXIS
            pane.YAxis.Title = new AxisLabel("", "Times New Roman", 12, Color.Transparent, false, false, false);
            // The default Y axis is hidden by making its text and tics transparent and tiny;
            // visible scales come only from axes created by CreateYAxis.
            pane.YAxis.Scale.FontSpec.Size = 1;
            pane.YAxis.Scale.FontSpec.FontColor = Color.Transparent;
            pane.YAxis.Title.FontSpec.FontColor = Color.Transparent;
            pane.YAxis.MinorTic.Color = Color.Transparent;
            pane.YAxis.MajorTic.Color = Color.Transparent;

            // PANE CONFIG
            pane.Title.IsVisible = false;
            pane.IsBoundedRanges = true;

            // X GRID
            pane.XAxis.MajorGrid.IsVisible = true;
            pane.XAxis.MajorGrid.Color = GridColor;
            pane.XAxis.MajorGrid.PenWidth = 0.2F;
            pane.XAxis.MajorGrid.DashOn = 10.0F;
            pane.XAxis.MajorGrid.DashOff = 0.0F;

            pane.XAxis.MinorGrid.IsVisible = false;
            pane.XAxis.MinorGrid.Color = GridColor;
            pane.XAxis.MinorGrid.PenWidth = 0.1F;
            pane.XAxis.MinorGrid.DashOn = 1.0F;
            pane.XAxis.MinorGrid.DashOff = 0.0F;

            pane.XAxis.Color = GridColor;
            pane.Fill = new Fill(BackColor);
            pane.Margin.Right = 5;
            pane.Margin.Left = 10;
            pane.Chart.Fill = pane.Fill;
        }

        /// <summary>
        /// Обновляет график
        /// </summary>
        private void UpdateGraphPane()
        {
            try
            {
                // AxisChange recomputes the automatic ranges before drawing; Refresh paints
                // immediately instead of waiting for the next paint message.
                zedGraph.AxisChange();
                zedGraph.Invalidate();
                zedGraph.Refresh();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Сброс масштабов на графике
        /// </summary>
        public void ResetScale()
        {
            pane.XAxis.Scale.MinAuto = true;
            pane.XAxis.Scale.MaxAuto = true;

            foreach (YAxis axis in pane.YAxisList)
            {
                axis.Scale.MinAuto = true;
                axis.Scale.MaxAuto = true;
            }

            // Recalculates so the automatic ranges take effect at once.
            UpdateGraphPane();
        }

        /// <summary>
        /// Добавляет историческую линию на график
        /// </summary>
        /// <param name="channel">Исторический канал</param>
        private void AddHistoricalChannel(HistoricalChannel channel)
        {
            // Если список свободных цветов закончился, то..
            if (BrushesList.Count == 0)
            {
                return;
            }

            // Берем цвет
            var color = BrushesList[0];
            // The colour is removed so no later channel on this chart gets the same one.
            BrushesList.RemoveAt(0);

            // Задаем координаты по у
            int yAxis = CreateYAxis(color, true);

            // Для перерисовки
            float[] points = channel.Points;

            // Добавляем точки на график
            zgSeries dataSeries = new zgSeries(pane, channel.Name, color);
            // Ties the curve to its own axis, created just above, so each channel scales
            // independently.
            dataSeries.Series.YAxisIndex = yAxis;
            SeriesCollection.Add(dataSeries);

            for (int i = 0; i < points.Length; i++)
            {
                // Point i is placed i TimeBase steps after StartTime: with a 2-second TimeBase,
                // point 3 lands at StartTime + 6 s.
                var ticks = channel.TimeBase.Ticks * i;
                DateTime date = new XDate(channel.StartTime + new TimeSpan(ticks));
                double val = points[i];
                dataSeries.Append(date, val);
            }

            // Historical channels are not added to Signals, so the timer never appends to them,
            // and the X axis keeps this automatic range unless a real-time signal on the same
            // chart later fixes the five-minute window.
            ResetScale();
        }

        /// <summary>
        /// Добавляет в ZedGraph реальный канал
        /// </summary>
        /// <param name="channel">Реальный канал</param>
        private void AddRealtimeChannel(SignalBase channel)
        {
            // Если достигли предела числа сигналов на одном графике
            if (BrushesList.Count == 0)
            {
                return;
            }

            // Берем цвет 
            var color = BrushesList[0];
            BrushesList.RemoveAt(0);

            // Задаем координаты по у
            bool drawGrid = pane.CurveList.Count == 0;
            // Only the first curve's axis draws grid lines; with several axes, each would
            // otherwise draw its own grid at different heights.
            int yAxis = CreateYAxis(color, drawGrid);

            // Добавляем точки на график
            zgSeries dataSeries = new zgSeries(pane, channel.FullName, color);
            dataSeries.Series.YAxisIndex = yAxis;
            SeriesCollection.Add(dataSeries);

            // Подписываемся на события сигнала
            channel.DataUpdated += Signal_DataUpdated;

            // The series is kept by this chart, not in the signal's shared DataBag, so the same
            // signal on another chart or in the trends view keeps its own line.
            seriesOfSignal[channel] = dataSeries;

            // Signal_DataUpdated looks the series up, so it must be stored before the signal
            // joins Signals, which the timer iterates.
            Signals.Add(channel);

            ResetScale();
        }

        /// <summary>
        /// Метод вызывается при обновлении данных. Добавляет точки на график
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        private void Signal_DataUpdated(object sender)
        {
            var signal = (SignalBase)sender;
            var dataseries = seriesOfSignal[signal];

            // Status to double
            double status = Convert.ToDouble(signal.Status);

            Action transferDataToPoint = () =>
            {
                // The point is stamped with the local time of this call, not with a time carried
                // by the signal; its value is Status as read before the Invoke.
                DateTime currentTime = DateTime.Now;
                dataseries.Append(currentTime, status);
                AcceptVisiblityRange();

                // Remove old point
                if (dataseries.Points.Count > 60000)
                {
                    // Each call appends exactly one point and removes at most one, so once a
                    // series passes 60000 points it stays at 60000. With the 10 ms timer that is
                    // at most about 100 points a second, roughly ten minutes of history, more than
                    // the five-minute window shown.
                    dataseries.Points.RemoveAt(0);
                }

                UpdateGraphPane();
            };

            // Invoke runs the append and redraw on this control's UI thread and blocks the caller
            // until it finishes, so the same method serves both the timer tick and the signal's
            // DataUpdated event.
            Dispatcher.Invoke(transferDataToPoint);
        }

        /// <summary>
        /// Метод регулирует область с данными
        /// </summary>
        private void AcceptVisiblityRange()
        {
            // Fixes the X range to the last five minutes on every update: at 12:00:00 the axis
            // shows 11:55:00 to 12:00:00. Setting Min and Max turns off the automatic range that
            // ResetScale just enabled.
            var xMax = new XDate(DateTime.Now);
            var xMin = new XDate(DateTime.Now.AddMinutes(-5));

            pane.XAxis.Scale.Min = xMin;
            pane.XAxis.Scale.Max = xMax;
        }

        /// <summary>
        /// Добавляет сигнал на график
        /// </summary>
        /// <param name="signal">Сигнал</param>
        public void AddSignal(object signal)
        {
            // Any other type, including null, is ignored.
            if (signal is SignalBase)
            {
                AddRealtimeChannel((SignalBase)signal);
            }
            else if (signal is HistoricalChannel)
            {
                AddHistoricalChannel((HistoricalChannel)signal);
            }
        }

        /// <summary>
        /// Метод вызывается, при перетаскивании сигнала на график
        /// </summary>
        private void zgChart_Drop(object sender, DragEventArgs e)
        {
            // The dropped object is taken from DataBridge.MovableSignal, not from the drag data.
            var signal = DataBridge.MovableSignal;
            AddSignal(signal);
            // Cleared so that a later drop without a new drag passes null, which AddSignal
            // ignores.
            DataBridge.MovableSignal = null;
            // The drop is this chart's alone: it does not bubble on to the trends view's grid.
            e.Handled = true;
        }

        private void zgChart_DragEnter(object sender, DragEventArgs e)
        {
            // Accepts every drag as a move, whatever it carries.
            e.Effects = DragDropEffects.Move;
        }

        /// <summary>
        /// Закрывает дочерний график
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The cast requires the chart to sit directly in a Grid; any other parent throws
            // InvalidCastException.
            Grid childContainer = (Grid)this.Parent;
            childContainer.Children.Remove(this);

            // A closed chart stops drawing and lets go of the project, its signals and the view.
            clientStoping();
            DataBridge.Project.ClientStarting -= clientStarting;
            DataBridge.Project.ClientStoping -= clientStoping;
            foreach (var signal in Signals) signal.DataUpdated -= Signal_DataUpdated;
            ucTrendsView.ReDrawNotification -= UcTrendsView_RedrawNotification;

            // Raised after removal, so handlers see the chart already detached.
            if (AfterDeletionEvent != null)
                AfterDeletionEvent();
        }
    }
}
