/*
 * Panel that puts each child on the clock spiral at the time in its DayTime attached property and
 * turns it to point at the centre. Dragging a child with the left button rotates it about the
 * spiral centre: the press records its starting time and the angle from child to pointer, each
 * move turns the pointer's total angle since the press into a time offset, and release or lost
 * capture clears that state. Screen points reach the 90.9 by 100 model area by flipping y and
 * undoing the fit-and-centre transform used when arranging.
 */
namespace SpiralClock
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    public class SpiralPanel : Panel
    {
        static SpiralPanel()
        {
            // The default is fixed when the type initialises, so children without a value share
            // that time; AffectsArrange re-runs arrange on any change.
            DayTimeProperty = DependencyProperty.RegisterAttached("DayTime", typeof(DateTime), typeof(SpiralPanel),
                                new FrameworkPropertyMetadata(DateTime.Now, FrameworkPropertyMetadataOptions.AffectsArrange));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SpiralPanel), new FrameworkPropertyMetadata(typeof(SpiralPanel)));
        }
        const double r1 = 22.52;
        const double r2 = 18;
        const double a = 4.439999999999998;
        const double b = -2.8775213711014676;
        const double x0 = 50;
        const double y0 = 45.5;
        public static readonly DependencyProperty DayTimeProperty;
        /// <summary>
        /// The child being dragged; null whenever no drag is in progress.
        /// </summary>
        UIElement _capturedElement = null;
        Vector _click, _item;
        Point _itemPoint, _clickPoint;
        double _correctionAngle;
        DateTime _currentDateTime;
        public SpiralPanel()
        {
            // A transparent, not null, background makes empty areas hit-testable, so presses
            // anywhere in the panel reach it.
            this.Background = Brushes.Transparent;
        }
        /// <summary>
        /// Previous move's angle, used to spot the pointer crossing the ±π seam.
        /// </summary>
        double _currentAngle;
        /// <summary>
        /// Whole turns added to undo seam jumps, kept within ±4π, which is 24 hours.
        /// </summary>
        double _stabilityFactor;
        public static void SetDayTime(UIElement element, DateTime value)
        {
            element.SetValue(DayTimeProperty, value);
        }
        public static DateTime GetDayTime(UIElement element)
        {
            return (DateTime)element.GetValue(DayTimeProperty);
        }

        /// <summary>
        /// (∞, 400) with children up to 60 by 20 returns (60, 400).
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = new Size(0, 0);
            foreach (UIElement child in Children)
            {
                child.Measure(availableSize);
                size.Width = Math.Max(size.Width, child.DesiredSize.Width);
                size.Height = Math.Max(size.Height, child.DesiredSize.Height);
            }
            //no infinity!
            size.Width = double.IsPositiveInfinity(availableSize.Width) ?
                           size.Width : availableSize.Width;
            size.Height = double.IsPositiveInfinity(availableSize.Height) ?
                           size.Height : availableSize.Height;
            return size;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Only a hit inside a child starts a drag; a hit on the background matches no child.
            HitTestResult result =
                        VisualTreeHelper.HitTest(this, e.GetPosition(this));

            foreach (UIElement child in Children)
            {
                if (null == result)
                    break;
                Visual v = result.VisualHit as Visual;
                if (null != v && v.IsDescendantOf(child))
                {
                    _capturedElement = child;
                    Cursor = Cursors.ScrollAll;
                    _currentDateTime = (DateTime)_capturedElement.GetValue(DayTimeProperty);
                    _itemPoint = CalculatePosition(CalculateAngle(_currentDateTime));
                    _clickPoint = e.GetPosition(this);


                    // Flip y to the upward model axis, undo the fit, then subtract the spiral
                    // centre so both points become vectors from it.
                    _clickPoint.Y = ActualHeight - _clickPoint.Y;
                    _clickPoint = GetInversePointTransform(new Size(ActualWidth, ActualHeight)).Transform(_clickPoint);

                    _itemPoint.X = (-x0) + _itemPoint.X;
                    _itemPoint.Y = (-y0) + _itemPoint.Y;

                    _clickPoint.X = (-x0) + _clickPoint.X;
                    _clickPoint.Y = (-y0) + _clickPoint.Y;

                    _item.X = _itemPoint.X;
                    _item.Y = _itemPoint.Y;

                    _click.X = _clickPoint.X;
                    _click.Y = _clickPoint.Y;

                    // AngleBetween gives signed degrees within ±180; storing this offset means
                    // grabbing a child off its exact point does not make it jump.
                    _correctionAngle = Vector.AngleBetween(_item, _click) * Math.PI / 180;

                    CaptureMouse();
                    break;
                }
            }

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (null != _capturedElement)
            {

                // Built from the DayTime saved at the press, not the live one, so deltaAngle is
                // the whole turn since the press.
                _itemPoint = CalculatePosition(CalculateAngle(_currentDateTime));
                _clickPoint = e.GetPosition(this);

                _clickPoint.Y = ActualHeight - _clickPoint.Y;
                _clickPoint = GetInversePointTransform(new Size(ActualWidth, ActualHeight)).Transform(_clickPoint);
                _itemPoint.X = (-x0) +_itemPoint.X;
                _itemPoint.Y = (-y0) +_itemPoint.Y;

                _clickPoint.X = (-x0) + _clickPoint.X;
                _clickPoint.Y = (-y0) + _clickPoint.Y;
                _item.X = _itemPoint.X;
                _item.Y = _itemPoint.Y;

                _click.X = _clickPoint.X;
                _click.Y = _clickPoint.Y;
                var deltaAngle = (Vector.AngleBetween(_item, _click) * Math.PI / 180) - _correctionAngle;

                // A sign flip with a large magnitude is read as crossing the seam: a previous 3.0
                // then −3.1 adds 2π, giving 3.18 and no jump.
                if (Math.Sign(_currentAngle) != Math.Sign(deltaAngle))
                    if (Math.Abs(deltaAngle) > Math.PI / 2)
                    {
                        if (deltaAngle > 0)
                            _stabilityFactor -= 2 * Math.PI;
                        else
                            _stabilityFactor += 2 * Math.PI;
                        // C# % keeps the dividend's sign, so the factor stays between −4π and 4π.
                        _stabilityFactor %= 4 * Math.PI;
                    }
                // Negated because clockwise, negative turns mean later times.
                var time = AngleToTime(-(deltaAngle + _stabilityFactor));
                _capturedElement.SetValue(DayTimeProperty, _currentDateTime.Add(time));
                // Arranging at once moves the child during the drag without waiting for layout.
                ArrangeChild(_capturedElement, new Size(ActualWidth, ActualHeight));
                _currentAngle = deltaAngle;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (null != _capturedElement)
            {
                // Ending the drag first means the capture-lost handler raised by the release finds
                // nothing to end.
                EndDrag();
                ReleaseMouseCapture();
            }
            base.OnMouseLeftButtonUp(e);
        }
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            // Capture lost with the button held (another window took it) ends the drag, because
            // the button-up will not come here.
            if (null != _capturedElement)
                EndDrag();
            base.OnLostMouseCapture(e);
        }
        private void EndDrag()
        {
            _capturedElement = null;
            _currentAngle = 0;
            _stabilityFactor = 0;
            Cursor = Cursors.Arrow;
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in Children)
            {
                ArrangeChild(child, finalSize);
            }
            return finalSize;
        }
        private void ArrangeChild(UIElement child, Size finalSize)
        {
            var dt = (DateTime)child.GetValue(DayTimeProperty);
            var angle = CalculateAngle(dt);
            var position = CalculatePosition(angle);
            TransformGroup trans = this.GetPointTransform(finalSize);
            Point transformed = trans.Transform(position);
            // Top-left corner on the spiral point, with y flipped from the model's upward axis.
            child.Arrange(new Rect(transformed.X, finalSize.Height - transformed.Y, child.DesiredSize.Width, child.DesiredSize.Height));

            TransformGroup childTransform = new TransformGroup();
            // Render transforms pivot on the top-left corner by default; this shift first puts a
            // point 3 in from the middle of the left edge on the spiral, so the rotation swings
            // the child about it.
            childTransform.Children.Add(new TranslateTransform(-3, -child.DesiredSize.Height / 2));
            // 270 degrees plus 30 per hour: 0:00 turns the child's width up toward the centre
            // above it, and 3:00, at 360, points it right toward the centre.
            childTransform.Children.Add(new RotateTransform(180 + 180 * CalculateRotationAngle(dt) / Math.PI));
            var frameworkChild = child as FrameworkElement;
            if (null != frameworkChild)
                frameworkChild.RenderTransform = childTransform;
        }

        private TransformGroup GetPointTransform(Size  size)
        {
            double height = size.Height;
            double width = size.Width;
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
            double dx = Math.Abs(width - scale * 90.9) / 2;
            double dy = Math.Abs(height - scale * 100) / 2;


            var st = new ScaleTransform(scale, scale);
            var tt = new TranslateTransform(dx, dy);
            var group = new TransformGroup();
            group.Children.Add(st);
            group.Children.Add(tt);
            return group;
        }
        /// <summary>
        /// Removes the offset before dividing by the scale; for 181.8 by 300, screen (40, 150)
        /// becomes (40, 100) and then model (20, 50).
        /// </summary>
        private TransformGroup GetInversePointTransform(Size  size)
        {
            double height = size.Height;
            double width = size.Width;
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
            double dx = Math.Abs(width - scale * 90.9) / 2;
            double dy = Math.Abs(height - scale * 100) / 2;
            var st = new ScaleTransform(1 / scale, 1 / scale);
            var tt = new TranslateTransform(-dx, -dy);
            var group = new TransformGroup();
            group.Children.Add(tt);
            group.Children.Add(st);
            return group;
        }

        private double CalculateAngle(DateTime time)
        {
            return CalculateAngle(time.TimeOfDay);
        }
        private double CalculateAngle(TimeSpan time)
        {
            // Only TimeOfDay is used, so dragging past midnight wraps the position onto the start
            // of the spiral.
            double elapsedAngle = -time.TotalSeconds * (Math.PI / 6) / 3600;
            return (((Math.PI * 3) / 2) - 2 * Math.PI + (elapsedAngle));
        }
        double CalculateRotationAngle(DateTime time)
        {
            return CalculateRotationAngle(time.TimeOfDay);
        }
        static double CalculateRotationAngle(TimeSpan time)
        {
            // Same rate as CalculateAngle with the opposite sign, plus π/2.
            double elapsedAngle = time.TotalSeconds * (Math.PI / 6) / 3600;
            return ((Math.PI / 2) + elapsedAngle);
        }
        static Point CalculatePosition(double θ)
        {
            double r = a + b * θ;
            double x = r * Math.Cos(θ) + x0;
            double y = r * Math.Sin(θ) + y0;
            return new Point(x, y);
        }
        static TimeSpan AngleToTime(double angle)
        {
            // Six hours per π radians: π/6 gives 3600 seconds, and the cast drops any fraction of
            // a second.
            return new TimeSpan(0, 0, (int)(6 * 60 * 60 * angle / Math.PI));
        }
    }
}
