/*
 * Templated selector that draws the spiral clock: its template supplies a canvas and an ellipse,
 * it fills the canvas with hour labels 0 to 24, and its own arrange pass puts the ellipse at the
 * current time and each label at its hour. Positions follow the same clockwise,
 * twelve-hours-per-turn spiral in a 90.9 by 100 model area, scaled and centred into the arranged
 * size with y flipped upward. A timer re-places just the ellipse between layout passes.
 */
namespace SpiralClock
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Shapes;
    [TemplatePart(Name = "PART_now", Type = typeof(Ellipse))]
    [TemplatePart(Name = "PART_LayoutRoot", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_canvas", Type = typeof(Canvas))]
    public class SpiralItemsControl :Selector
    {
        const double r1 = 22.52;
        const double r2 = 18;
        const double x0 = 50;
        const double y0 = 45.5;
        const double a = 4.439999999999998;
        const double b = -2.8775213711014676;
        /// <summary>
        /// Style given to each label when Initialize creates it; with no change callback, a later
        /// change reaches the labels only when the template is applied again.
        /// </summary>
        public static readonly DependencyProperty HourLabelStyleProperty =
            DependencyProperty.Register("HourLabelStyle", typeof(Style), typeof(SpiralItemsControl), new UIPropertyMetadata(null));
           static SpiralItemsControl()
           {
               // Makes the control look up its default style, and so its template, by its own
               // type.
               DefaultStyleKeyProperty.OverrideMetadata(typeof(SpiralItemsControl), new FrameworkPropertyMetadata(typeof(SpiralItemsControl)));
           }
        public SpiralItemsControl()
        {
            
            LayoutUpdated += SpiralItemsControl_LayoutUpdated;
            // Milliseconds, so every 20 seconds; Elapsed is raised on a thread-pool thread, not
            // the UI thread.
            _timer.Interval = 20000;
            _timer.Elapsed += TimerElapsed;
            // Runs only while the control is in the tree, so the timer neither ticks before the
            // template gives it a marker, nor keeps the control alive after its window closes.
            Loaded += (sender, e) => _timer.Start();
            Unloaded += (sender, e) => _timer.Stop();
        }

        public Style HourLabelStyle
        {
            get { return (Style)GetValue(HourLabelStyleProperty); }
            set { SetValue(HourLabelStyleProperty, value); }
        }
        private Canvas _canvas;
        private Ellipse _now;
        private readonly List<TextBlock> _hourLabels = new List<TextBlock>();
        private readonly List<Point> _hourPositions = new List<Point>();
        private readonly Timer _timer = new Timer();

        #region overrides
        /// <summary>
        /// The parts exist only once the template is applied, so the labels are built here;
        /// PART_now must be present, since Initialize and MeasureOverride use it unchecked.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _canvas = Template.FindName("PART_canvas", this) as Canvas;
            _now = Template.FindName("PART_now", this) as Ellipse;
            Initialize();
        }
        /// <summary>
        /// Labels use zoom 0.93 and the marker full scale, so the numbers sit on a slightly
        /// smaller, recentred spiral; y is flipped by subtracting from the height.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            base.ArrangeOverride(arrangeBounds);
            ArrangeNow(arrangeBounds);
            // For 181.8 by 300, zoom 0.93 gives scale 1.86, dx (181.8 − 169.074) / 2 = 6.363 and
            // dy (300 − 186) / 2 = 57.
            TransformGroup trans = this.GetPointTransform(arrangeBounds, 0.93);
            int j = 0;
            foreach (TextBlock t in _hourLabels)
            {
                Point p = this._hourPositions[j];
                Point labelPoint = trans.Transform(p);
                t.Arrange(new Rect(labelPoint.X - t.DesiredSize.Width / 2, arrangeBounds.Height - labelPoint.Y - t.DesiredSize.Height / 2, t.DesiredSize.Width, t.DesiredSize.Height));
                j++;
            }
            return arrangeBounds;
        }
        /// <summary>
        /// Measuring with the full constraint gives each item the DesiredSize that the arrange pass
        /// needs to centre it on its point.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            _now.Measure(constraint);

            foreach (TextBlock t in _hourLabels)
            {
                t.Measure(constraint);
            }
            return base.MeasureOverride(constraint);
        }

        #endregion
        #region arranging
        /// <summary>
        /// Arranges only the marker, so the timer can move it without a full layout pass.
        /// </summary>
        private void ArrangeNow(Size arrangeBounds)
        {
            double currentAngle = CalculateAngle(DateTime.Now);
            Point nowPosition = CalculatePosition(currentAngle);
            TransformGroup trans = this.GetPointTransform(arrangeBounds);
            Point transformed = trans.Transform(nowPosition);
            _now.Arrange(new Rect(transformed.X - _now.DesiredSize.Width / 2, arrangeBounds.Height - transformed.Y - _now.DesiredSize.Height / 2, _now.DesiredSize.Width, _now.DesiredSize.Height));
        }

        #endregion

        #region calculations
        private double CalculateAngle(DateTime time)
        {
            return CalculateAngle(time.TimeOfDay);
        }
        private double CalculateAngle(TimeSpan time)
        {
            // π/6 radians per hour, negative for clockwise travel; 0:00 gives −π/2 and 24:00 gives
            // −π/2 − 4π, the same direction two loops out.
            double elapsedAngle = -time.TotalSeconds * (Math.PI / 6) / 3600;
            return (((Math.PI * 3) / 2) - 2 * Math.PI + (elapsedAngle));
        }
        private Point CalculatePosition(double θ)
        {
            double r = a + b * θ;
            double x = r * Math.Cos(θ) + x0;
            double y = r * Math.Sin(θ) + y0;
            return new Point(x, y);
        }

        #endregion
        #region flipping transform
        private TransformGroup GetPointTransform(Size  size, double zoom=1)
        {
            double height = size.Height;
            double width = size.Width;

            // A zero dimension returns an empty group, which leaves points unchanged.
            if (height == 0 || width == 0)
                return new TransformGroup();

            double widthFactor = width / 90.9;
            double heightFactor = height / 100;
            double min = Math.Min(widthFactor, heightFactor);
            double scale = 1;
            if (min == widthFactor)
                scale = width / 90.9;
            else
                scale = height / 100;
            scale = scale * zoom;


            double dx = Math.Abs(width - scale * 90.9) / 2;
            double dy = Math.Abs(height - scale * 100) / 2;


            var st = new ScaleTransform(scale, scale);
            var tt = new TranslateTransform(dx, dy);
            var group = new TransformGroup();
            group.Children.Add(st);
            group.Children.Add(tt);
            return group;
        }
        #endregion

        #region initialize
        private void Initialize()
        {
            // A new template brings a new canvas, so the labels of the old one are dropped.
            _hourLabels.Clear();
            _hourPositions.Clear();
            _now.SetValue(Panel.ZIndexProperty, 10);
            _now.Height = _now.Width = 15;
            // Label 24 shares the direction of label 0 on the outer loop, so midnight marks both
            // ends.
            for (int i = 0; i <= 24; i++)
            {
                var hour = new TimeSpan(i, 0, 0);
                var angle = CalculateAngle(hour);
                var result = new TextBlock
                {
                    Style = this.HourLabelStyle,
                    Text = i.ToString()
                };
                var position = CalculatePosition(angle);
                // Without a canvas part the labels are still kept in the lists, so they are still
                // measured and arranged.
                if (_canvas != null)
                    this._canvas.Children.Add(result);
                this._hourPositions.Add(position);
                this._hourLabels.Add(result);
            }

        }

        #endregion
        #region event handlers
        private void SpiralItemsControl_LayoutUpdated(object sender, EventArgs e)
        {
        }
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Invoke blocks the timer thread until the UI thread has re-placed the marker at the
            // current rendered size.
            this.Dispatcher.Invoke(() => ArrangeNow(new Size(ActualWidth, ActualHeight)));
        }
        #endregion
    }
}
