/*
 * Draws a WPF line chart of trend values with a gridded, percent-labelled Y axis, an optional
 * bottom legend and a "load a trend file" overlay. The constructor builds four child canvases plus
 * a rotated Y-axis label inside the XAML-defined area. Callers add series with SetData or remove
 * them all with ClearData. Resizing and the property setters also trigger RenderGraph. Each render
 * recomputes layout, clears every canvas, then draws legends, grid lines and data points in that
 * order from the shared Lines list.
 */
#region using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

using GarreTor.Framework.Models.Trends;

using TextBlock = System.Windows.Controls.TextBlock;

#endregion

namespace GarreTor.Explorer.Controls
{
    public partial class StatsLineChart : UserControl
    {
        /// <summary>
        /// Setting a new value redraws at once; when true the left bar is given zero width and no
        /// tick labels are created.
        /// </summary>
        public bool HideYAxisValues
        {
            get { return _hideYAxisValues; }
            set
            {
                if (_hideYAxisValues!=value)
                {
                    _hideYAxisValues = value;
                    RenderGraph();
                }
            }
        }

        /// <summary>
        /// Number of horizontal grid bands, 5 by default; unlike the legend properties, changing it
        /// waits for the next render.
        /// </summary>
        public int HorizontalSegments { get; set; }
        public string LeftLegend
        {
            get { return _leftLegend; }
            set
            {
                if (_leftLegend != value)
                {
                    _leftLegend = value;
                    RenderGraph();
                }
            }
        }

        /// <summary>
        /// X offset of the plot area, read from the left bar's width. A null or zero-width bar
        /// still reports 33, so hiding the Y values keeps that gap.
        /// </summary>
        public double LeftGridMargin
        {
            get
            {
                if (leftBar == null || leftBar.Width <= 0)
                    return LEFT_BAR_WIDTH_NO_LEGEND;
                else
                    return leftBar.Width;
            }
        }

        /// <summary>
        /// Value that maps to the top of the plot; 100 switches tick labels to whole percentages.
        /// </summary>
        public int LeftMax { get; set; }


        /// <summary>
        /// Length of the longest series, or 0 with no lines; every series is spaced on this common
        /// X scale.
        /// </summary>
        public int MaxItems()
        {
            if (Lines.Count > 0)
                return (from l in Lines
                        select l.Values.Count()).Max();
            else
                return 0;
        }
        /// <summary>
        /// Forced to false whenever any line reports IsAcceptableLine, regardless of the stored
        /// flag.
        /// </summary>
        public bool ShowLegends
        {
            get
            {
                var acceptableLines = (from l in Lines
                                       where l.IsAcceptableLine
                                       select l).Count();
                if (acceptableLines > 0)
                    return false;

                return _showLegends;
            }
            set
            {
                if (_showLegends != value)
                {
                    _showLegends = value;
                    RenderGraph();
                }
            }
        }

        /// <summary>
        /// Only SetData with non-empty values sets this to true, and nothing in this class sets it
        /// back to false, so ClearData leaves the overlay hidden.
        /// </summary>
        public bool TrendsAreLoaded { get; set; }

        const int LEFT_BAR_WIDTH_DEFAULT = 48;
        const int LEFT_BAR_WIDTH_NO_LEGEND = 33;

        
        const int BOTTOM_MARGIN_DEFAULT = 5;
        const int BOTTOM_MARGIN_LEGEND = 25;

        const double EXECUTION_POINT_SIZE_MIN = 1f;
        const double EXECUTION_POINT_SIZE_MAX = 2f;

        Canvas graph;
        Canvas hashes;
        Canvas leftBar;
        StackPanel bottomLegend;

        /// <summary>
        /// Stroke used for both the grid lines and the bottom tick marks.
        /// </summary>
        Brush LineBrush = Brushes.LightGray;

        /// <summary>
        /// Height reserved under the plot: 25 when the legend is shown, otherwise 5.
        /// </summary>
        double bottomMargin = BOTTOM_MARGIN_DEFAULT;

        List<TrendGraphLine> Lines = new List<TrendGraphLine>();

        bool _hideYAxisValues;
        /// <summary>
        /// Stays false until the constructor has built every canvas, so RenderGraph ignores the
        /// setter calls made earlier in construction.
        /// </summary>
        bool initialized;
        string _leftLegend;
        bool _showLegends;
        TextBlock yAxisLabel;

        public StatsLineChart()
        {
            InitializeComponent();

            // Runs before leftBar exists; the setter's RenderGraph call returns early because
            // initialized is still false.
            LeftLegend = "Coverage %";

            LeftMax = 100;
            HorizontalSegments = 5;

            SizeChanged += StatsLineChart_SizeChanged;

            leftBar = new Canvas();
            leftBar.Width = LEFT_BAR_WIDTH_DEFAULT;
            leftBar.Margin = new Thickness(0);
            leftBar.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            area.Children.Add(leftBar);

            graph = new Canvas();
            graph.Margin = new Thickness(LeftGridMargin, 0, 0, bottomMargin);
            area.Children.Add(graph);
            // The graph canvas is placed above the hashes canvas (z-index 2 over 1), so data is
            // drawn over the tick strip where they overlap.
            Panel.SetZIndex(graph, 2);

            hashes = new Canvas();
            hashes.Height = bottomMargin + 10;
            area.Children.Add(hashes);
            Panel.SetZIndex(hashes, 1);

            bottomLegend = new StackPanel();
            bottomLegend.Orientation = Orientation.Horizontal;
            bottomLegend.Visibility = Visibility.Hidden;
            bottomLegend.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            bottomLegend.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;

            yAxisLabel = new TextBlock() { FontSize = 14, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(1), Text = LeftLegend };
            // Rotated 270 degrees so the label reads bottom-to-top; RenderGraph later uses its
            // ActualWidth as its vertical extent when centring it.
            yAxisLabel.RenderTransform = new RotateTransform(270);
            area.Children.Add(yAxisLabel);
            initialized = true;
        }

        public void ClearData()
        {
            Trace.WriteLineIf(TrendCoverageData.TRACE_TRENDS, "Graph Clear Data");
            Lines.Clear();
            RenderGraph();
        }

        /// <summary>
        /// Appends a series coloured by threshold: points at or above acceptableValue go on the
        /// green path, others on the red one. Repeated names add separate lines.
        /// </summary>
        public void SetData(string name, IEnumerable<float> values, double acceptableValue, double lineThickness)
        {
            Trace.WriteLineIf(TrendCoverageData.TRACE_TRENDS, "Graph Set Data:" + values.Count() + " AcceptableValue");

            if (values.Count() > 0)
                TrendsAreLoaded = true;

            var line = new TrendGraphLine { AcceptableValue = acceptableValue, Name = name, LineThickness = lineThickness, Values = values };

            Lines.Add(line);
            RenderGraph();
        }

        /// <summary>
        /// Appends a single-colour series; the values sequence is kept as given and is enumerated
        /// again on every render.
        /// </summary>
        public void SetData(string name, IEnumerable<float> values, Color color, double lineThickness)
        {
            Trace.WriteLineIf(TrendCoverageData.TRACE_TRENDS, "Graph Set Data:" + values.Count() + " Color");
            if (values.Count() > 0)
                TrendsAreLoaded = true;

            var line = new TrendGraphLine { LineColor = color, LineThickness = lineThickness, Name = name, Values = values };

            Lines.Add(line);
            RenderGraph();
        }

        void StatsLineChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Skips drawing in the designer, where the application resources used by the overlay
            // may not be available.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            RenderGraph();
        }

        /// <summary>
        /// Recomputes margins and visibility from the current size, then wipes and redraws all
        /// three canvases. Legends, grid and data must come after the Clear calls, because each
        /// only adds children.
        /// </summary>
        void RenderGraph()
        {
            if (!initialized) return;

            var height = area.ActualHeight;

            // The legend needs at least 100 px of total height; below that it is hidden and the
            // bottom margin shrinks to 5.
            if (ShowLegends && area.ActualHeight >= 100)
            {
                bottomMargin = BOTTOM_MARGIN_LEGEND;
                bottomLegend.Visibility = Visibility.Visible;
            }
            else
            {
                bottomMargin = BOTTOM_MARGIN_DEFAULT;
                bottomLegend.Visibility = Visibility.Hidden;
            }

            if (HideYAxisValues)
            {
                yAxisLabel.Visibility = Visibility.Hidden;
                leftBar.Width = 0;
            }
            else if (graph.ActualHeight <= 150 || string.IsNullOrEmpty(LeftLegend))
            {
                yAxisLabel.Visibility = Visibility.Hidden;
                leftBar.Width = LEFT_BAR_WIDTH_NO_LEGEND;
            }
            else
            {
                yAxisLabel.Visibility = Visibility.Visible;
                leftBar.Width = LEFT_BAR_WIDTH_DEFAULT;
            }

            if (!string.IsNullOrEmpty(LeftLegend))
                yAxisLabel.Text = LeftLegend;

            graph.Margin = new Thickness(LeftGridMargin, 0, 0, bottomMargin);

            leftBar.Height = height;
            // Clamped to 5 px so a tiny or not-yet-measured control never gets a negative size.
            graph.Height = Math.Max(height - bottomMargin, 5);
            graph.Width = Math.Max(ActualWidth - LeftGridMargin, 5);

            hashes.Height = bottomMargin + 10;
            // The tick strip starts 5 px above the plot's bottom edge and extends 10 px past the
            // reserved margin.
            hashes.Margin = new Thickness(LeftGridMargin, height - bottomMargin - 5, 0, 0);

            // Centres the rotated label vertically. For example, height 300, label width 80 and
            // margin 25 give a top of 150 + 40 - 12.5 = 177.5.
            yAxisLabel.Margin = new Thickness(0, height / 2 + yAxisLabel.ActualWidth / 2 - bottomMargin / 2, 0, 0);

            graph.Children.Clear();
            leftBar.Children.Clear();
            hashes.Children.Clear();

            RenderLegends();
            RenderLines();
            RenderData();
        }


        void RenderLegends()
        {
            if (ShowLegends && area.ActualHeight >= 100)
            {
                // RenderGraph has just cleared hashes, so the reused legend panel is re-added
                // there on every render.
                hashes.Children.Add(bottomLegend);

                bottomLegend.Children.Clear();

                foreach (TrendGraphLine line in Lines)
                {
                    // A blank, padded text block works as a colour swatch, filled from
                    // GetLineColor(100f).
                    bottomLegend.Children.Add(new TextBlock() { Text = "  ", Padding = new Thickness(5, 0, 5, 0), Background = line.GetLineColor(100f) });
                    bottomLegend.Children.Add(new TextBlock() { Text = line.Name, Padding = new Thickness(5, 0, 5, 0) });
                }

                // Pins the legend to the last 20 px of the strip; with a 25 px margin the strip is
                // 35 tall, so the top offset is 15.
                bottomLegend.Margin = new Thickness(20, hashes.Height - 20, 40, 0);
            }
        }

        void RenderData()
        {
            var height = graph.Height;
            var width = Math.Max(graph.Width, 5);

            foreach (var line in Lines)
            {
                // Dot radius is half the per-value width, clamped to 1..2. At width 400, 50 values
                // give 4, then 2, so dots are drawn; 300 values give 0.67, then 1, and the
                // pointSize > 1 test suppresses dots.
                double pointWidth = width / line.Values.Count() / 2f;
                pointWidth = Math.Min(pointWidth, EXECUTION_POINT_SIZE_MAX);

                double pointSize = Math.Max(pointWidth, EXECUTION_POINT_SIZE_MIN);

                PathGeometry green, red;

                if (line.IsAcceptableLine)
                {
                    green = CreatePath(TrendGraphLine.GREEN_BRUSH, line.LineThickness);
                    red = CreatePath(TrendGraphLine.RED_BRUSH, line.LineThickness);
                }
                else
                {
                    var lineColorBrush = new SolidColorBrush(line.LineColor);
                    green = CreatePath(lineColorBrush, line.LineThickness);
                    // Without a threshold both names point to one path, so the colour test below
                    // changes nothing.
                    red = green;
                }

                int count = 0;
                double previousValue = 0;
                // Uses the longest series rather than this line's own length, so a shorter series
                // starts at the left edge with the same spacing.
                int maxCount = MaxItems() - 1;

                foreach (float value in line.Values)
                {
                    var path = value >= line.AcceptableValue ? green : red;

                    // With width 400 and a longest series of 5 values, maxCount is 4 and points
                    // fall at x = 0, 100, 200, 300, 400. A single-value chart puts its point at 0
                    // to avoid dividing by zero.
                    double x = maxCount == 0 ? 0 : width / maxCount * count;
                    // Y is measured upward from the bottom; DrawLine and the ellipse centre flip
                    // it. Value 75 with LeftMax 100 and height 200 gives y = 150, drawn 50 px from
                    // the top.
                    double y = (double)value / LeftMax * height;

                    if ((count > 0))
                    {
                        double ox = width / maxCount * (count - 1);
                        double oy = previousValue / LeftMax * height;
                        // A negative value on either end breaks the line, and the next check also
                        // drops its dot, leaving a gap.
                        if (previousValue >= 0 && value >= 0)
                            DrawLine(graph, path, ox, oy, x, y);
                    }

                    if (value >= 0 && (pointSize > 1))
                    {
                        var e = new EllipseGeometry() { Center = new Point(x, height - y), RadiusX = pointSize, RadiusY = pointSize };
                        path.AddGeometry(e);
                    }
                    previousValue = value;
                    count++;
                }
            }

            // Without loaded trends, a half-transparent panel covering the plot prompts the user
            // to load a file.
            if (!TrendsAreLoaded)
            {
                var border = new System.Windows.Controls.Border()
                {
                    Width = graph.Width,
                    Height = graph.Height,
                    Background = (Brush)new BrushConverter().ConvertFromString("#80FFFFFF"),
                    BorderThickness = new Thickness(0),
                };

                var infoBlock = new System.Windows.Controls.TextBlock()
                {
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    FontSize = (double)(new FontSizeConverter().ConvertFromString("10pt")),
                    FontWeight = (FontWeight)(new FontWeightConverter().ConvertFromString("Bold")),
                    Foreground = (Brush)new BrushConverter().ConvertFromString("Gray")
                };

                var hyperlink = new System.Windows.Documents.Hyperlink()
                {
                    Foreground = (Brush)Application.Current.Resources["DarkDarkBlue"]
                };

                // The link's command and colour come from application-level resources keyed
                // "LoadTrendFile" and "DarkDarkBlue".
                hyperlink.Command = (ICommand)Application.Current.Resources["LoadTrendFile"];
                ((IAddChild)hyperlink).AddText("Load a trend file");

                ((IAddChild)infoBlock).AddChild(hyperlink);
                ((IAddChild)infoBlock).AddText(" to see");
                ((IAddChild)infoBlock).AddChild(new System.Windows.Documents.LineBreak());
                ((IAddChild)infoBlock).AddText("trend data in this chart.");

                Panel.SetZIndex(border, 10000);
                border.Child = infoBlock;

                graph.Children.Add(border);
            }
        }


        /// <summary>
        /// Adds an empty Path to the graph and returns its geometry for callers to fill with
        /// segments and dots. Using the brush for both fill and stroke makes the dots solid.
        /// </summary>
        PathGeometry CreatePath(Brush Brush, double thickness)
        {
            var line = new Path();
            graph.Children.Add(line);
            Panel.SetZIndex(line, 2);

            line.Fill = Brush;
            line.Stroke = Brush;
            line.StrokeThickness = thickness;

            var pg = new PathGeometry();
            line.Data = pg;

            return pg;
        }

        /// <summary>
        /// Draws the grid border and bands on the graph canvas and their labels on the left bar. It
        /// then draws tick marks on the hashes strip at the same X spacing as the data.
        /// </summary>
        void RenderLines()
        {
            var height = graph.Height;
            var width = Math.Max(graph.Width, 5);

            if (height == 0 || width == 0)
                return;

            double hSegPercent = 100.0 / HorizontalSegments;
            double segHeight = height * (hSegPercent / 100);

            var pathLines = new Path();
            Panel.SetZIndex(pathLines, 1);

            graph.Children.Add(pathLines);
            pathLines.Stroke = LineBrush;
            pathLines.StrokeThickness = 1;

            var pgLines = new PathGeometry();
            pathLines.Data = pgLines;

            DrawVerticalLine(graph, pgLines, 0, 0, height);
            DrawVerticalLine(graph, pgLines, width, 0, height);

            // Grid lines are placed from the top and labels from the bottom; even spacing lines
            // them up. With height 200 and 5 bands each step is 40 and labels run 0% to 100%.
            for (int i = 0; i <= HorizontalSegments; i++)
            {
                double v = i * segHeight;
                DrawHorizontalLine(graph, pgLines, 0, v, width);
                // The top line gets a fixed 100% label and sits 3 px lower than the others,
                // keeping it inside the bar.
                if (i == HorizontalSegments)
                    CreateSideTextPercent(height, 100, 1, v - 10);
                else
                    CreateSideTextPercent(height, hSegPercent, i, v - 7);
            }


            pathLines = new Path();
            Panel.SetZIndex(pathLines, 1);
            hashes.Children.Add(pathLines);
            pathLines.Stroke = LineBrush;
            pgLines = new PathGeometry();
            pathLines.Data = pgLines;
            pathLines.StrokeThickness = 1;

            int max = MaxItems() - 1;

            if (max > 0)
            {
                // Ticks go only at interior points (1 to max-1), since the plot's vertical borders
                // already mark both ends.
                for (int i = 1; i < max; i++)
                {
                    DrawVerticalLine(hashes, pgLines, width / max * i, hashes.Height - 10, 10);
                }
            }
        }

        void CreateSideTextPercent(double h, double segPercent, int i, double vPos)
        {
            if (HideYAxisValues) return;

            var tb = new TextBlock()
            {
                Height = 14,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Padding = new Thickness(0, 0, 2, 0),
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Width = Math.Max(leftBar.Width - 2, 5)
            };

            // Other maxima scale the band fraction. LeftMax 250 at 20% per band, index 2, gives
            // 0.4 * 250 = "100.0".
            if (LeftMax == 100)
                tb.Text = (segPercent * i).ToString("0") + '%';
            else
                tb.Text = ((segPercent * i / 100) * LeftMax).ToString("N1");

            // vPos is measured from the bottom, so it is converted to a top margin; the extra 14
            // is the block's height.
            tb.Margin = new Thickness(0, h - vPos - 14, 2, 0);
            leftBar.Children.Add(tb);
        }

        /// <summary>
        /// Takes bottom-up Y values and flips them against the element's Height into canvas
        /// coordinates. Each call adds a separate open figure.
        /// </summary>
        static void DrawLine(FrameworkElement item, PathGeometry pg, double sx, double sy, double ex, double ey)
        {
            var f = new PathSegmentCollection();
            f.Add(new LineSegment(new Point(ex, item.Height - ey), true));
            pg.Figures.Add(new PathFigure(new Point(sx, item.Height - sy), f, false));
        }

        /// <summary>
        /// Runs from the right edge (Width - x) leftward by l, clamped at 0. Y is used as a
        /// top-based canvas coordinate without flipping.
        /// </summary>
        static void DrawHorizontalLine(FrameworkElement item, PathGeometry pg, double x, double y, double l)
        {
            var f = new PathSegmentCollection();
            f.Add(new LineSegment(new Point(Math.Max(item.Width - x - l, 0), y), true));
            pg.Figures.Add(new PathFigure(new Point(Math.Max(item.Width - x, 0), y), f, false));
        }

        /// <summary>
        /// Y is measured up from the bottom. For the ticks, y = Height - 10 and l = 10 span canvas
        /// rows 10 to 0, the top 10 px of the strip.
        /// </summary>
        static void DrawVerticalLine(FrameworkElement item, PathGeometry pg, double x, double y, double l)
        {
            x = Math.Max(x, 0);
            var f = new PathSegmentCollection();
            f.Add(new LineSegment(new Point(x, item.Height - y - l), true));
            pg.Figures.Add(new PathFigure(new Point(x, item.Height - y), f, false));
        }
    }
}
