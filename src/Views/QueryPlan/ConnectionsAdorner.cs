/*
 * Draws connector lines from each query plan step to each of its child steps, on top of the
 * adorned element. On every render it walks the visual tree below the adorned element and collects
 * the QueryPlanStepView instances. For each parent it then draws a three-segment line per child:
 * right from the parent's Step button, across to just left of the child's button, then a short
 * stub into it. A parent's start points are stepped down by verticalPadding, so several children
 * leave at distinct heights. All positions are read from the current layout, so the steps must
 * already be arranged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using SolsaVels.Profiler.Client.Model.QueryPlan;

namespace SolsaVels.Profiler.Client.Views.QueryPlan
{
	public class ConnectionsAdorner : Adorner
	{
		/// <summary>
		/// Vertical gap, in device-independent units, between the start points of consecutive
		/// connectors that leave the same parent.
		/// </summary>
		private const float verticalPadding = 4f;

		private readonly UIElement adornedElement;
		private Pen connectorPen;

		public ConnectionsAdorner(UIElement adornedElement) : base(adornedElement)
		{
			this.adornedElement = adornedElement;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			// The pen is black at alpha 102 of 255, about 40% opacity, and 1 unit wide; it is
			// rebuilt on each render and frozen so it cannot be changed afterwards.
			connectorPen = new Pen(new SolidColorBrush(new Color{ A = 102, R = 0, G = 0, B = 0}), 1.0);
			connectorPen.Freeze();

			DrawConnectingLines(drawingContext);
		}

		private void DrawConnectingLines(DrawingContext dc)
		{
			// This is a lazy sequence, so First below walks the visual tree again for every child,
			// and First throws if a child model has no matching view.
			var steps = FindChildrenByType<QueryPlanStepView>(adornedElement);
			foreach (var stepView in steps)
			{
				var origin = OriginForParent(stepView);
				// Horizontal run from the origin: the step view's width beyond its button, plus
				// 10.
				var midpoint = LengthForHorizontalSegment(stepView) + 10;

				var index = 0;
				foreach (QueryPlanStepModel childModel in stepView.Model.Children)
				{
					var childView = steps.First(x => x.Model == childModel);
					// Example: with 3 children the origin sits 6 above the button's middle, so the
					// anchors land at -6, -2 and +2.
					var anchor = origin.Add(0, index * verticalPadding);
					var step1 = new Point(anchor.X + midpoint, anchor.Y);
					// Ends 10 units left of the child button's left edge; step2 then runs back to
					// that edge.
					var termination = TerminusForChild(childView).Add(-10, 0);
					var step2 = new Point(termination.X + 10, termination.Y);

					var pen = connectorPen;

					dc.DrawLine(pen, anchor, step1);
	                // This middle segment becomes diagonal whenever the anchor and the child's
	                // middle differ in height.
	                dc.DrawLine(pen, step1, termination);
					dc.DrawLine(pen, termination, step2);

					index++;
				}
			}
		}

		private Point OriginForParent(QueryPlanStepView step)
		{
			var btn = step.Step;
			var locationOrigin = btn.TransformToAncestor(adornedElement).Transform(new Point(0, 0));
			var x = locationOrigin.X + btn.ActualWidth;
			// The y-coordinate is the button's vertical middle, raised so the fan of anchors
			// starts above it.
			var y = locationOrigin.Y + btn.ActualHeight / 2 - OffsetToAllowForChildren(step);
			return new Point(x, y);
		}

		private static double LengthForHorizontalSegment(QueryPlanStepView step)
		{
			var btn = step.Step;
			return step.ActualWidth - btn.ActualWidth;
		}

		private static double OffsetToAllowForChildren(QueryPlanStepView step)
		{
			// Example: 3 children give (3 * 4) / 2 = 6; no children give 0.
			return (step.Model.Children.Count*verticalPadding)/2.0f;
		}

		private Point TerminusForChild(QueryPlanStepView step)
		{
			var btn = step.Step;
			var locationOrigin = btn.TransformToAncestor(adornedElement).Transform(new Point(0, 0));
			// The child end is the left edge of the child's button, at its vertical middle.
			return locationOrigin.Add(0, btn.ActualHeight/2);
		}

		/// <summary>
		/// Depth-first search that stops descending at a match, so a T nested inside another T is
		/// never returned.
		/// </summary>
		private static IEnumerable<T> FindChildrenByType<T>(DependencyObject parent) where T : DependencyObject
		{
			for (int index=0; index<VisualTreeHelper.GetChildrenCount(parent); index++)
			{
				var child = VisualTreeHelper.GetChild(parent, index);
				if (child is T)
				{
					yield return child as T;
				}
				else
				{
					foreach (var c in FindChildrenByType<T>(child))
					{
						yield return c;
					}
				}
			}
		}
	}
}
