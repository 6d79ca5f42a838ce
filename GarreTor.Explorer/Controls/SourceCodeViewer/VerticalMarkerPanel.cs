/*
 * Draws a horizontal mark on a canvas for each unvisited sequence point, scaled so the whole file
 * fits the panel's height. Points are stored per start line, with the first point on a line
 * winning. Their pixel rows are derived into _linesToDraw using scale = ActualHeight /
 * FileLineCount, and Rebuild turns those rows into Path children. Size changes and FileLineCount
 * recompute the rows, while theme changes, new points and Clear only redraw. Moving the mouse near
 * a mark sets the hovered point and shows a tooltip, and a left click then raises
 * SequencePointClick.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using GarreTor.Interfaces;
using GarreTor.Interfaces.Explorer;
using GarreTor.Interfaces.View;
using GarreTor.Interfaces.IEventArgs;

namespace GarreTor.Explorer.Controls.SourceCodeViewer
{
    public class VerticalMarkerPanel : Canvas
    {
        #region declarations

        /// <summary>
        /// Every added point, keyed by StartLine. A second point on the same line is ignored.
        /// </summary>
        private readonly IDictionary<int, ICoverageViewInstrumentedPoint> _unvisitedLineSequencePoints;
        private readonly IDictionary<int, ICoverageViewInstrumentedPoint> _linesToDraw;
        private int _fileLineCount;
        /// <summary>
        /// Pixels per source line. It is 0 while FileLineCount is 0, which puts every mark on row
        /// 0.
        /// </summary>
        private double _scaleFactor;
        /// <summary>
        /// Set as a side effect of _IsHoveredOverSequencePoint. It is cleared when the mouse moves
        /// off the marks or leaves the panel, and MouseDown reads it.
        /// </summary>
        private ICoverageViewInstrumentedPoint _hoveredSequencePoint;
        private ITheme _theme;
        /// <summary>
        /// The tooltip text last shown, so the tooltip is rebuilt only when the hovered line
        /// changes.
        /// </summary>
        private string _lastToolTip;

        private ToolTip _tooltip = new ToolTip();

        #endregion

        #region events

        public event EventHandler<SequencePointClickEventArgs> SequencePointClick;

        #endregion

        #region properties

        public ITheme Theme
        {
            get { return _theme; }
            set
            {
                // Redraws only when the reference actually changes.
                if (_theme != value)
                {
                    _theme = value;
                    Rebuild();
                }
            }
        }

        #endregion

        #region ctor

        static VerticalMarkerPanel()
        {
            // Makes WPF look up the default style keyed by this type instead of the one for
            // Canvas.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(VerticalMarkerPanel),
                                                                      new FrameworkPropertyMetadata(typeof(VerticalMarkerPanel)));
        }

        public VerticalMarkerPanel()
        {
            _unvisitedLineSequencePoints = new Dictionary<int, ICoverageViewInstrumentedPoint>();
            _linesToDraw = new Dictionary<int, ICoverageViewInstrumentedPoint>();

            MouseDown += VerticalMarkerPanelWPF_MouseDown;
            MouseLeave += VerticalMarkerPanelWPF_MouseLeave;
            MouseMove += VerticalMarkerPanelWPF_MouseMove;
            SizeChanged += VerticalMarkerPanelWPF_SizeChanged;

            // The tooltip appears without delay, near the pointer, and stays collapsed until a
            // mark is hovered.
            ToolTipService.SetInitialShowDelay(_tooltip, 0);
			_tooltip.Placement = PlacementMode.Mouse;
			_tooltip.VerticalOffset = -12;
			_tooltip.HorizontalOffset = -12;
            _tooltip.Visibility = Visibility.Collapsed;
            ToolTip = _tooltip;
        }

        public VerticalMarkerPanel(ITheme theme)
            : this()
        {
            Theme = theme;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Needed to spread the marks over the height. Points added before it is set all map to row
        /// 0 until this setter recalculates them.
        /// </summary>
        public int FileLineCount
        {
            get { return _fileLineCount; }
            set
            {
                _fileLineCount = value;
                // Stored mark rows are recomputed for the new scale and redrawn; with none, passing
                // true redraws at once, but only if the panel already has a height.
                if (_unvisitedLineSequencePoints.Count == 0)
                    _UpdateScaleFactor(true);
                else
                    _RecalculateLinesToDraw();
            }
        }

        public void AddSequencePoint(ICoverageViewInstrumentedPoint sequencePoint)
        {
            // A new point gets a row from the current scale and triggers a full redraw. A point on
            // an already stored line changes nothing.
            if (!_unvisitedLineSequencePoints.ContainsKey(sequencePoint.StartLine))
            {
                _unvisitedLineSequencePoints.Add(sequencePoint.StartLine, sequencePoint);
                _AddLineToDraw(sequencePoint);
                Rebuild();
            }
        }

        /// <summary>
        /// Clears the current panel.
        /// </summary>
        public void Clear()
        {
            // Drops all points and rows, so Rebuild leaves the panel with no marks.
            _unvisitedLineSequencePoints.Clear();
            _linesToDraw.Clear();
            _fileLineCount = 0;
            Rebuild();
        }

        public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
        {
            return null;
        }

        /// <summary>
        /// Rebuilds the panel after a clear or new points or theme changed.
        /// </summary>
        public void Rebuild()
        {
            // Nothing is drawn before layout gives the panel a height. The SizeChanged handler
            // recomputes the rows and redraws once it has one, provided points exist.
            if (ActualHeight == 0)
            {
                return;
            }

            Children.Clear();
            // A white background and red marks are used when no theme is set or the theme gives no
            // highlight brush.
            Background = new SolidColorBrush( Colors.White);

            Brush markBrush = null;
            if (Theme != null)
            {
                Background = Theme.SourceCodeBackgroundColor;
                markBrush = Theme.HighlightUnvisitedCodeColor;
            }
            if (markBrush == null)
            {
                markBrush = new SolidColorBrush(Colors.Red);
            }
            foreach (int startLine in _linesToDraw.Keys)
            {
                var line = new Path
                               {
                                   Height = 2,
                                   Width = Width,
                                   Margin = new Thickness(0, startLine, 0, 0),
                                   Stroke = markBrush,
                                   StrokeThickness = 2,
                                   ToolTip = _tooltip
                               };

                var gem = new PathGeometry();
                line.Data = gem;

                var col = new PathSegmentCollection();
                col.Add(new LineSegment(new Point(0, 0), true));

                gem.Figures.Add(new PathFigure(new Point(ActualWidth, 0), col, false));
                Children.Add(line);
            }
        }

        #endregion

        #region event handlers

        private void VerticalMarkerPanelWPF_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A height change alters the scale, so the rows are recomputed from the stored points.
            _RecalculateLinesToDraw();
        }

        private void VerticalMarkerPanelWPF_MouseMove(object sender, MouseEventArgs e)
        {
            if (_unvisitedLineSequencePoints.Count > 0)
            {
                Point mousePos = e.GetPosition(sender as UIElement);
                // Probes the row under the pointer, then ±1 up to ±6 pixels, which gives a
                // 13-pixel hit band around each mark. The first row found wins: nearest first, and
                // below before above at equal distance.
                if (_IsHoveredOverSequencePoint(mousePos.Y) ||
                    _IsHoveredOverSequencePoint(mousePos.Y + 1) ||
                    _IsHoveredOverSequencePoint(mousePos.Y - 1) ||
                    _IsHoveredOverSequencePoint(mousePos.Y + 2) ||
                    _IsHoveredOverSequencePoint(mousePos.Y - 2) ||
                    _IsHoveredOverSequencePoint(mousePos.Y + 3) ||
                    _IsHoveredOverSequencePoint(mousePos.Y - 3) ||
                    _IsHoveredOverSequencePoint(mousePos.Y + 4) ||
                    _IsHoveredOverSequencePoint(mousePos.Y - 4) ||
                    _IsHoveredOverSequencePoint(mousePos.Y + 5) ||
                    _IsHoveredOverSequencePoint(mousePos.Y - 5) ||
                    _IsHoveredOverSequencePoint(mousePos.Y + 6) ||
                    _IsHoveredOverSequencePoint(mousePos.Y - 6))
                {
                    Cursor = Cursors.Hand;
                    string NewToolTip = ("Unvisited @ line " + _hoveredSequencePoint.StartLine);
                    // The tooltip content is replaced only when the text changes. The service is
                    // disabled while the content is swapped and re-enabled afterwards.
                    if (_lastToolTip != NewToolTip)
                    {
                        ToolTipService.SetIsEnabled(_tooltip, false);
   		                _lastToolTip = NewToolTip;
						_tooltip.Content = new TextBlock { Text = NewToolTip, HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch };
                        ToolTipService.SetInitialShowDelay(_tooltip, 0);
                        ToolTipService.SetPlacement(_tooltip, PlacementMode.Mouse);
                        _tooltip.Visibility = Visibility.Visible;
                        ToolTipService.SetIsEnabled(_tooltip, true);
                    }
                    return;
                }
            }

            // Away from any mark, or with no points, the cursor returns to default and no point is
            // hovered, so clicks do nothing.
            Cursor = null;
            _hoveredSequencePoint = null;
        }

        private void VerticalMarkerPanelWPF_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left click while a mark is hovered raises the event, and it carries the
            // hovered point.
            if (e.LeftButton == MouseButtonState.Pressed &&
                _hoveredSequencePoint != null &&
                SequencePointClick != null)
                SequencePointClick(this, new SequencePointClickEventArgs(_hoveredSequencePoint));
        }

        private void VerticalMarkerPanelWPF_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_hoveredSequencePoint != null)
            {
                _hoveredSequencePoint = null;
                // Resetting the remembered text makes the tooltip rebuild when the mouse returns
                // to the same mark.
                _lastToolTip = null;
                _tooltip.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        private void _RecalculateLinesToDraw()
        {
            // With no points there is nothing to place, and the existing rows and scale are left
            // as they are.
            if (_unvisitedLineSequencePoints.Count == 0)
            {
                return;
            }
            _linesToDraw.Clear();
            _UpdateScaleFactor(false);
            foreach (ICoverageViewInstrumentedPoint sequencePoint in _unvisitedLineSequencePoints.Values)
            {
                _AddLineToDraw(sequencePoint);
            }
            Rebuild();
        }

        private void _UpdateScaleFactor(bool redraw)
        {
            if (_fileLineCount == 0)
            {
                _scaleFactor = 0;
            }
            else
            {
                _scaleFactor = ActualHeight / _fileLineCount;
            }
            if (redraw && ActualHeight > 0)
            {
                Rebuild();
            }
        }

        private void _AddLineToDraw(ICoverageViewInstrumentedPoint sequencePoint)
        {
            // For example, scale 2 and StartLine 37 give row 74. Math.Round's default rounds
            // midpoints to even, so 5.5 becomes 6 and 4.5 becomes 4.
            int position = (int)Math.Round((sequencePoint.StartLine * _scaleFactor), 0);
            if (!_linesToDraw.ContainsKey(position))
            {
                _linesToDraw.Add(position, sequencePoint);
            }
        }

        private bool _IsHoveredOverSequencePoint(double mousePos)
        {
            // Fractional coordinates are truncated toward zero, so 74.9 probes row 74.
            int mousePosInt = (int)mousePos;
            if (_linesToDraw.ContainsKey(mousePosInt))
            {
                _hoveredSequencePoint = _linesToDraw[mousePosInt];
                return true;
            }
            return false;
        }
    }
}
