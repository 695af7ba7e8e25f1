/*
 * Shows a query plan with Ctrl+wheel zoom, drag-to-pan and a minimap whose indicator rectangle
 * mirrors the visible part of the scaled, scrolled plan. Zooming changes rootScale, while panning
 * and minimap clicks or drags move rootContainer's scroll offsets. UpdateMiniMap then recomputes
 * the indicator's size and position from those offsets and the scale. While the indicator is being
 * dragged, draggingMiniMap stops scroll-change events from repositioning it, so it follows the
 * mouse rather than the recomputed offsets.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Controls;
using SolsaVels.Profiler.Client.Model.QueryPlan;
using Point = System.Windows.Point;

namespace SolsaVels.Profiler.Client.Views.QueryPlan
{
	public partial class QueryPlanView
    {
        /// <summary>
        /// Each wheel event adds or subtracts this step regardless of Delta's size, for example
        /// 1.00 becomes 1.05.
        /// </summary>
        private const double ZoomFactor = 0.05;
        /// <summary>
        /// Mouse position in rootContainer when a pan starts; origin holds the scroll offsets at
        /// that moment.
        /// </summary>
        private Point start;
        private Point origin;

        /// <summary>
        /// Mouse position on MiniMap and the indicator's Canvas left and top when an indicator drag
        /// starts; moves are measured against these.
        /// </summary>
        private Point vaClickPoint;
        private Point vaPosition;
        // This prevents conflicts with the Scroll event
        bool draggingMiniMap = false;

        public QueryPlanView()
        {
            InitializeComponent();
            // The adorner layer is found by walking up the visual tree, so it is looked up after
            // loading rather than in the constructor.
            Loaded += delegate
                      	{
                      		var adornerLayer = AdornerLayer.GetAdornerLayer(root);
                      		adornerLayer.Add(new ConnectionsAdorner(root));
                      	};
        }

    	#region Zoom & Pan
        
        /// <summary>
        /// The indicator's size is the viewport's share of the zoomed plan, capped at the minimap's
        /// size. For example, a root 1000 wide at scale 2 gives 2000; a 500 viewport gives 0.25, so
        /// a 200-wide minimap gets a 50-wide indicator. Its position is the scroll offset as a
        /// fraction of the extent: an offset of 600 in an extent of 2000 puts it at 60.
        /// </summary>
        private void UpdateMiniMap()
        {
            double zoomedViewWidth = root.ActualWidth * rootScale.ScaleX;
            double zoomedViewHeight = root.ActualHeight * rootScale.ScaleY;

            double scaledPercentW = rootContainer.ViewportWidth / zoomedViewWidth;
            double scaledPercentH = rootContainer.ViewportHeight / zoomedViewHeight;

            // The area indicator size always corresponds to the ViewPort proportion
            VisibleArea.Width = Math.Min(MiniMap.ActualWidth * scaledPercentW, MiniMap.ActualWidth);
            VisibleArea.Height = Math.Min(MiniMap.ActualHeight * scaledPercentH, MiniMap.ActualHeight);

            // Relative value based on the scroll position
            double left = MiniMap.ActualWidth * (rootContainer.HorizontalOffset / rootContainer.ExtentWidth);
            double top = MiniMap.ActualHeight * (rootContainer.VerticalOffset / rootContainer.ExtentHeight);

            // Position the indicator
            Canvas.SetLeft(VisibleArea, left);
            Canvas.SetTop(VisibleArea, top);
        }

        //Zoom with CTRL + MouseWheel
        private void HandleMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Without Ctrl the event is left unhandled, so the wheel keeps its normal behaviour.
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl)) return;

            double direction = e.Delta > 0 ? ZoomFactor : -ZoomFactor;
            // X and Y change together and are then clamped to zoomSlider's Minimum and Maximum, so
            // the wheel can't go past the slider's range.
            rootScale.ScaleX += direction;
            rootScale.ScaleY += direction;

            // Limit the scale
            if (rootScale.ScaleX < zoomSlider.Minimum)
                rootScale.ScaleY = rootScale.ScaleX = zoomSlider.Minimum;
            if (rootScale.ScaleX > zoomSlider.Maximum)
                rootScale.ScaleY = rootScale.ScaleX = zoomSlider.Maximum;

            // Any scale other than 1 asks for the zoom panel; returning to 1 doesn't hide it.
            if (rootScale.ScaleX != 1)
                DisplayMiniMap();

            UpdateMiniMap();
            // Marked handled so the wheel event doesn't go on to the elements further up the
            // route.
            e.Handled = true;
        }

        private void DisplayMiniMap()
        {
            // DataContext must be a QueryPlanModel; the panel stays hidden if the user has hidden
            // it.
            QueryPlanModel model = (QueryPlanModel)DataContext;
            if (!model.UserHasHiddenZoomPanel)
                model.DisplayZoomPanel = true;
        }

        //Pan with holding left mouse button
        private void HandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            start = e.GetPosition(rootContainer);
            origin = new Point(rootContainer.HorizontalOffset, rootContainer.VerticalOffset);
            // Capturing on root keeps move and up events coming to root even when the pointer
            // leaves it during the drag.
            root.CaptureMouse();
        }

        private void HandleMouseMove(object sender, MouseEventArgs e)
        {
            if (!root.IsMouseCaptured)
                return;

            // Dragging the mouse 30 px to the right gives delta.X = -30, so the offset drops by 30
            // and the plan follows the pointer.
            Vector delta = start - e.GetPosition(rootContainer);

            // Scroll to the new position
            rootContainer.ScrollToHorizontalOffset(origin.X + delta.X);
            rootContainer.ScrollToVerticalOffset(origin.Y + delta.Y);
            UpdateMiniMap();
        }

        private void HandleMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing capture ends the pan, because HandleMouseMove only acts while root holds
            // capture.
            root.ReleaseMouseCapture();
            UpdateMiniMap();
        }

        private void HandleMiniMapClick(object sender, MouseButtonEventArgs e)
        {
            // Ignored while the indicator itself is being dragged.
            if (VisibleArea.IsMouseCaptured) return;

            Point mouseFix = e.GetPosition(MiniMap);
            // The indicator jumps to the click point at once. The scroll that follows raises
            // ScrollChanged, and since no drag is active, UpdateMiniMap then places it from the
            // new offsets.
            Canvas.SetLeft(VisibleArea, mouseFix.X);
            Canvas.SetTop(VisibleArea, mouseFix.Y);

            double halfViewPortWidth = VisibleArea.ActualWidth / 2;
            double halfViewPortHeight = VisibleArea.ActualHeight / 2;

            // The click point, less half the indicator's size, becomes a fraction of the minimap
            // and then an offset in extent units. For example, a click at X 100 with a 50-wide
            // indicator on a 200-wide minimap gives (100-25)/200 = 0.375 of ExtentWidth.
            double ratioX = (mouseFix.X - halfViewPortWidth) / MiniMap.ActualWidth;
            double ratioY = (mouseFix.Y - halfViewPortHeight) / MiniMap.ActualHeight;

            double goToX = rootContainer.ExtentWidth * ratioX;
            double goToY = rootContainer.ExtentHeight * ratioY;

            rootContainer.ScrollToHorizontalOffset(goToX);
            rootContainer.ScrollToVerticalOffset(goToY);
            e.Handled = true;
        }

        private void SliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Recomputes the indicator whenever the zoom slider's value changes.
            UpdateMiniMap();
        }

        private void rootContainer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Skipped during an indicator drag, so the indicator isn't pulled back to the
            // recomputed position while the mouse moves it.
            if (!draggingMiniMap)
                UpdateMiniMap();
        }

        //VisibleArea manipulation with mouse
        private void VisibleArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The flag is set before the scrolling starts, so the ScrollChanged events from this
            // drag leave the indicator alone.
            draggingMiniMap = true;
            vaClickPoint = e.GetPosition(MiniMap);
            double left = Canvas.GetLeft(VisibleArea);
            double top = Canvas.GetTop(VisibleArea);
            vaPosition = new Point(left, top);
            VisibleArea.CaptureMouse();
            e.Handled = true;
        }

        private void VisibleArea_MouseMove(object sender, MouseEventArgs e)
        {
            if (!VisibleArea.IsMouseCaptured)
                return;

            // Measured from the click point
            Vector delta = vaClickPoint - e.GetPosition(MiniMap);
            // For example, a press at (50,40) with the indicator at (20,10), then a move to
            // (60,40), gives delta (-10,0) and puts the indicator at (30,10).
            Point actualPosition = vaPosition - delta;
            Canvas.SetLeft(VisibleArea, actualPosition.X);
            Canvas.SetTop(VisibleArea, actualPosition.Y);

            // From the actual position to the root container;
            // VerticalOffset and HorizontalOffset properties demand less CPU.
            // The indicator's left and top, unlike a click point, are its corner, so they map to
            // the offsets as UpdateMiniMap places it: a left of 60 on a 200-wide minimap gives
            // 0.3 of ExtentWidth.
            double ratioX = actualPosition.X / MiniMap.ActualWidth;
            double ratioY = actualPosition.Y / MiniMap.ActualHeight;

            double goToX = rootContainer.ExtentWidth * ratioX;
            double goToY = rootContainer.ExtentHeight * ratioY;

            rootContainer.ScrollToHorizontalOffset(goToX);
            rootContainer.ScrollToVerticalOffset(goToY);
        }

        private void VisibleArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the flag lets later scroll changes update the indicator again.
            draggingMiniMap = false;
            VisibleArea.ReleaseMouseCapture();
        }

        private void HandleResetClick(object sender, RoutedEventArgs e)
        {
            // Back to unscaled, scrolled to the top-left corner, with the indicator recomputed.
            rootScale.ScaleX = rootScale.ScaleY = 1;
            rootContainer.ScrollToHorizontalOffset(0);
            rootContainer.ScrollToVerticalOffset(0);
            UpdateMiniMap();
        }

        #endregion
    }
}
