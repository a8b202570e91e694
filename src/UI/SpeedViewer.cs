/*
 * Draws a running line chart of download and upload amounts per second on a Canvas taken from the
 * control's template, with an L-shaped axis and a text label for the peak value. OnApplyTemplate
 * must run first, because it stores the canvas, the axis polyline and the two stroke brushes that
 * the drawing methods use. A resize or any change to either bound collection triggers a full
 * redraw. Each redraw replaces both polylines and writes the highest visible value into MaxSpeed,
 * and a binding carries that value to the label.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Shapes;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Data;
using Torrent.Utils;

namespace Torrent.UI
{
    public class SpeedViewer : Control
    {
        Canvas canvas;
        /// <summary>
        /// Sets how many samples are drawn, one per 5 pixels of control width. It is only set on
        /// resize, so until then Take(0) leaves each chart line with just its start point.
        /// </summary>
        int maxPointsDisplayed;
        double width;
        double height;
        Polyline axisLine;
        Brush downBrush;
        Brush upBrush;
        /// <summary>
        /// The current chart lines are kept so that each redraw can remove the previous line from
        /// the canvas before it adds a new one.
        /// </summary>
        Polyline plineDown;
        Polyline plineUp;

        public SpeedViewer()
        {
            this.SizeChanged += SpeedViewer_SizeChanged;
        }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Both are found by type: the first Canvas in the template, and the first Polyline
            // inside that canvas, which serves as the axis.
            this.canvas = (Canvas)this.FindChildren<Canvas>().FirstOrDefault();
            axisLine = (from Polyline i in canvas.FindChildren<Polyline>() select i).FirstOrDefault();

            this.canvas.Measure(new Size(10240, 10240));

            this.width = this.canvas.ActualWidth;
            this.height = this.canvas.ActualHeight;

            // If either resource is another kind of brush, this cast throws.
            this.downBrush = (SolidColorBrush)App.Current.Resources["DownloadChartLineColor"];
            this.upBrush = (SolidColorBrush)App.Current.Resources["UploadChartLineColor"];
        }

        /// <summary>
        /// This handler reads canvas, so the template must be applied before the first resize.
        /// </summary>
        private void SpeedViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.width = canvas.ActualWidth;
            this.height = canvas.ActualHeight;

            // The width is truncated before the division, so a control 603.7 pixels wide shows 120
            // samples.
            maxPointsDisplayed = (int)this.ActualWidth / 5;

            this.UpdateCharts();
            this.UpdateAxis();
        }

        public int MaxSpeed
        {
            get { return (int)GetValue(MaxSpeedProperty); }
            set { SetValue(MaxSpeedProperty, value); }
        }

        private void UpdateAxis()
        {
            if (width == 0 || height == 0)
                return;

            if (axisLine != null)
            {
                // The three points run down the left edge and then along the bottom edge. Canvas y
                // grows downward, so height is the bottom.
                axisLine.Points.Clear();
                axisLine.Points.Add(new Point(0, 0));
                axisLine.Points.Add(new Point(0, height));
                axisLine.Points.Add(new Point(width, height));
            }

            var maxSpeedText = (from TextBlock i in canvas.FindChildren<TextBlock>() where i.Name == "maxspeed" select i).FirstOrDefault();
            if (maxSpeedText != null)
            {
                // The label shows MaxSpeed through the converter, so it follows every value
                // UpdateCharts assigns.
                maxSpeedText.SetBinding(TextBlock.TextProperty, new Binding
                {
                    Path = new PropertyPath("MaxSpeed"),
                    Source = this,
                    Converter = new Torrent.Converters.SpeedToHumanViewConverter()
                });
            }
        }

        public static readonly DependencyProperty MaxSpeedProperty = DependencyProperty.Register("MaxSpeed", typeof(int), typeof(SpeedViewer), new PropertyMetadata(0));

        public static readonly DependencyProperty VolumeDownPerSecondProperty = DependencyProperty.Register("VolumeDownPerSecond", typeof(ObservableCollection<int>), typeof(SpeedViewer), new PropertyMetadata(null, (d, e) =>
        {
            var c = (SpeedViewer)d;

            var n = (INotifyCollectionChanged)e.NewValue;
            var o = (INotifyCollectionChanged)e.OldValue;

            // The handler moves from the old collection to the new one, so only the current list
            // triggers redraws. Both properties use this handler, so a change to either list
            // redraws both lines.
            if (e.NewValue != null)
                n.CollectionChanged += c.c_CollectionChanged;

            if (e.OldValue != null)
                o.CollectionChanged -= c.c_CollectionChanged;
        }));

        public static readonly DependencyProperty VolumeUpPerSecondProperty = DependencyProperty.Register("VolumeUpPerSecond", typeof(ObservableCollection<int>), typeof(SpeedViewer), new PropertyMetadata(null, (d, e) =>
        {
            var c = (SpeedViewer)d;

            var n = (INotifyCollectionChanged)e.NewValue;
            var o = (INotifyCollectionChanged)e.OldValue;

            if (e.NewValue != null)
                n.CollectionChanged += c.c_CollectionChanged;

            if (e.OldValue != null)
                o.CollectionChanged -= c.c_CollectionChanged;
        }));

        public ObservableCollection<int> VolumeDownPerSecond
        {
            get { return (ObservableCollection<int>)GetValue(VolumeDownPerSecondProperty); }
            set { SetValue(VolumeDownPerSecondProperty, value); }
        }

        public ObservableCollection<int> VolumeUpPerSecond
        {
            get { return (ObservableCollection<int>)GetValue(VolumeUpPerSecondProperty); }
            set { SetValue(VolumeUpPerSecondProperty, value); }
        }

        void c_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateCharts();
        }

        private void UpdateCharts()
        {
            if (width == 0 || height == 0)
                return;

            // Both series must exist and be the same length, because they share one skip count and
            // one x spacing.
            if (this.VolumeDownPerSecond == null || this.VolumeUpPerSecond == null || this.VolumeDownPerSecond.Count != this.VolumeUpPerSecond.Count)
                return;

            int max = 0;

            if (this.VolumeDownPerSecond != null)
                max = (from i in this.VolumeDownPerSecond select (int?)i).Max() ?? 0;

            if (this.VolumeUpPerSecond != null)
                max = Math.Max(max, (from i in this.VolumeUpPerSecond select (int?)i).Max() ?? 0);

            // Empty or all-zero data draws nothing and prevents a division by zero in the y
            // formula.
            if (max == 0)
                return;

            // Keeps the newest samples. With 300 stored and 120 displayable, skip is 180, so
            // samples 180 to 299 are drawn.
            var skip = Math.Max(0, this.VolumeDownPerSecond.Count - maxPointsDisplayed);
            int maxVisible = 0;

            if (this.VolumeDownPerSecond != null)
            {
                var arr = this.VolumeDownPerSecond.Skip(skip).Take(maxPointsDisplayed).ToArray();

                var count = arr.Length;
                var y1 = height;
                var x1 = 0D;
                // Spreads the samples over the full width. After the start point at (0, height),
                // 120 samples on a 600-pixel canvas land at x = 5, 10, ... up to 600.
                var sx = width / count;
                // Tracks the largest drawn value, which is separate from the scale max.
                // DefaultIfEmpty gives 0 when nothing is visible.
                maxVisible = arr.DefaultIfEmpty().Max();

                if (plineDown != null)
                {
                    canvas.Children.Remove(plineDown);
                }

                plineDown = new Polyline
                {
                    Stroke = downBrush,
                    StrokeThickness = 1
                };

                plineDown.Points.Add(new Point(x1, y1));
                canvas.Children.Add(plineDown);

                for (int i = 0; i < count; i++)
                {
                    // Flips y so that larger values sit higher. With height 100 and max 50, a
                    // sample of 25 maps to y = 50 and a sample of 50 reaches the top edge.
                    var y2 = height - height * arr[i] / max;
                    var x2 = x1 + sx;

                    plineDown.Points.Add(new Point(x2, y2));

                    x1 = x2;
                    y1 = y2;
                }
            }

            if (this.VolumeUpPerSecond != null)
            {
                // Uses the same layout as the download line and shares skip and max, so both lines
                // have one scale and line up sample by sample.
                var arr = this.VolumeUpPerSecond.Skip(skip).Take(maxPointsDisplayed).ToArray();

                var count = arr.Length;
                var y1 = height;
                var x1 = 0D;
                var sx = width / count;
                maxVisible = Math.Max(maxVisible, arr.DefaultIfEmpty().Max());

                if (plineUp != null)
                {
                    canvas.Children.Remove(plineUp);
                }

                plineUp = new Polyline
                {
                    Stroke = upBrush,
                    StrokeThickness = 1
                };

                plineUp.Points.Add(new Point(x1, y1));
                canvas.Children.Add(plineUp);

                for (int i = 0; i < count; i++)
                {
                    var y2 = height - height * arr[i] / max;
                    var x2 = x1 + sx;

                    plineUp.Points.Add(new Point(x2, y2));

                    x1 = x2;
                    y1 = y2;
                }
            }

            // The label shows the peak among drawn samples, which can be lower than the scale max
            // when older, larger samples have scrolled off.
            this.MaxSpeed = maxVisible;
        }

        static Color CreateColor(uint color)
        {
            // Unpacks a 32-bit ARGB value starting from the low byte. For example, 0x80FF0000
            // gives alpha 0x80, red 0xFF, green 0 and blue 0.
            byte b = (byte)color;
            color >>= 8;
            byte g = (byte)color;
            color >>= 8;
            byte r = (byte)color;
            color >>= 8;
            byte a = (byte)color;
            return Color.FromArgb(a, r, g, b);
        }

        public static Brush CreateBrush(uint color)
        {
            return new SolidColorBrush(CreateColor(color));
        }
    }
}
