/*
 * Draws a spiral clock: an ellipse marks the current time and labels 0 to 23 sit at their hours
 * along the curve. Time becomes a clockwise angle of one turn per twelve hours, and the angle
 * becomes a point whose distance from the centre grows with the turn, so the later hours lie on an
 * outer loop. Points live in a 90.9 by 100 model area, and each layout pass scales and centres
 * them into LayoutRoot, measuring y upward through Canvas.Bottom.
 */
namespace SpiralClock
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public partial class SClock : UserControl
    {
        const double r1 = 22.52;
        const double r2 = 18;
        const double a = 4.439999999999998;
        const double b = -2.8775213711014676;
        const double x0 = 50.5;
        const double y0 = 45.5;
        private readonly Ellipse el = new Ellipse();
        /// <summary>
        /// Pixels per model unit, rewritten by every GetPointTransform or TransformPoint call and
        /// used for the marker size and the label fonts.
        /// </summary>
        private double scale = 1;
        /// <summary>
        /// Model points of the hour labels, in the same order as hourLabels so index j pairs a
        /// label with its point.
        /// </summary>
        private readonly List<Point> hourPositions = new List<Point>();
        private readonly List<TextBlock> hourLabels = new List<TextBlock>();
        public SClock()
        {
            InitializeComponent();

            LayoutRoot.LayoutUpdated += LayoutRoot_LayoutUpdated;
            Initialize();
        }
        /// <summary>
        /// Re-places the marker at DateTime.Now and each label at its hour after each layout pass.
        /// </summary>
        private void LayoutRoot_LayoutUpdated(object sender, EventArgs e)
        {
            // These sizes use the scale of the previous pass; GetPointTransform below refreshes it
            // before the fonts are set.
            el.Height = scale * 5;
            el.Width = scale * 5;
            var angle = CalculateAngle(DateTime.Now);
            var position = CalculatePosition(angle);
            TransformGroup trans = this.GetPointTransform();
            Point transformed = trans.Transform(position);
            // Half the rendered size is subtracted to centre the ellipse on its point.
            el.SetValue(Canvas.LeftProperty, transformed.X - el.ActualWidth / 2);
            el.SetValue(Canvas.BottomProperty, transformed.Y - el.ActualHeight / 2);
            el.ToolTip = DateTime.Now.ToShortTimeString();
            int j = 0;
            foreach (TextBlock t in hourLabels)
            {
                Point p = hourPositions[j];
                Point labelPoint = trans.Transform(p);
                t.FontSize = scale * 5;
                t.SetValue(Canvas.LeftProperty, labelPoint.X - t.ActualWidth / 2);
                t.SetValue(Canvas.BottomProperty, labelPoint.Y - t.ActualHeight / 2);
                j++;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            el.Height = 5;
            el.Width = 5;
            el.Fill = new SolidColorBrush(Color.FromArgb(100, 0, 0, 0));
            el.Stroke = Brushes.Black;

            el.VerticalAlignment = VerticalAlignment.Bottom;
            el.HorizontalAlignment = HorizontalAlignment.Left;

            // -(π + π/2 + π/4) is -7π/4; TransformPoint also stores the current scale in the
            // field.
            var zero = CalculatePosition(-(Math.PI + Math.PI / 2 + Math.PI / 4));
            TransformPoint(zero);
            canvas.Children.Add(el);
        }
        private Point TransformPoint(Point inputPoint)
        {
            double height = this.LayoutRoot.ActualHeight;
            double width = this.LayoutRoot.ActualWidth;
            double widthFactor = width / 90.9;
            double heightFactor = height / 100;
            double min = Math.Min(widthFactor, heightFactor);

            double scale = 1;
            if (min == widthFactor)
                scale = width / 90.9;
            else
                scale = height / 100;
            this.scale = scale;
            double dx = Math.Abs(width - scale * 90.9) / 2;
            double dy = Math.Abs(height - scale * 100) / 2;
            var st = new ScaleTransform(scale, scale);
            var tt = new TranslateTransform(dx, dy);


            Point p = inputPoint;
            p = st.Transform(p);
            p = tt.Transform(p);
            return p;
        }
        private TransformGroup GetPointTransform()
        {
            double height = this.LayoutRoot.ActualHeight;
            double width = this.LayoutRoot.ActualWidth;
            double widthFactor = width / 90.9;
            double heightFactor = height / 100;
            double min = Math.Min(widthFactor, heightFactor);

            double scale = 1;
            // The smaller factor lets the whole model area fit: 181.8 by 300 gives factors 2 and
            // 3, scale 2, dx 0 and dy (300 − 200) / 2 = 50.
            if (min == widthFactor)
                scale = width / 90.9;
            else
                scale = height / 100;
            this.scale = scale;
            double dx = Math.Abs(width - scale * 90.9) / 2;
            double dy = Math.Abs(height - scale * 100) / 2;


            var st = new ScaleTransform(scale, scale);
            var tt = new TranslateTransform(dx, dy);
            TransformGroup group = new TransformGroup();
            group.Children.Add(st);
            group.Children.Add(tt);
            return group;
        }

        private double CalculateAngle(DateTime time)
        {
            return CalculateAngle(time.TimeOfDay);
        }
        private double CalculateAngle(TimeSpan time)
        {
            // π/6 radians per hour, negative for clockwise travel: 0:00 gives −π/2, below the
            // centre, and 3:00 gives −π, to its left.
            double elapsedAngle = -time.TotalSeconds * (Math.PI / 6) / 3600;
            return (((Math.PI * 3) / 2) - 2 * Math.PI + (elapsedAngle));
        }
        private Point CalculatePosition(double θ)
        {
            // The radius grows as θ falls through the day, so 0:00 and 12:00 share a direction but
            // lie on different loops.
            double r = a + b * θ;
            double x = r * Math.Cos(θ) + x0;
            double y = r * Math.Sin(θ) + y0;
            return new Point(x, y);
        }
        private void Initialize()
        {
            // Labels are created at the field's initial scale of 1; the layout handler later sizes
            // and places them.
            for (int i = 0; i <= 23; i++)
            {
                var hour = new TimeSpan(i, 0, 0);
                var angle = CalculateAngle(hour);
                var result = new TextBlock
                {
                    FontSize = 10 *scale, Foreground = new SolidColorBrush(Color.FromArgb(50, 0, 0, 0))
                };
                var position = CalculatePosition(angle);
                canvas.Children.Add(result);
                this.hourPositions.Add(position);
                result.Text = i.ToString();
                this.hourLabels.Add(result);
            }

        }
    }
}
