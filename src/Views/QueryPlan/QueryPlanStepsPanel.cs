/*
 * Lays out query plan steps as a left-to-right tree on a Canvas. Measure keeps only the children
 * that are ContentPresenters holding a QueryPlanStepModel and places each of them. A root goes at
 * (0,0). A child goes right of its parent by the parent's width plus StepPadding, and down from
 * the parent's top by the subtree heights of its earlier siblings. Arrange reuses the rectangles
 * computed during measure, so measure must run first. The reported desired size is a square of the
 * larger extent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SolsaVels.Profiler.Client.Model.QueryPlan;

namespace SolsaVels.Profiler.Client.Views.QueryPlan
{
	public class QueryPlanStepsPanel : Canvas
	{
		/// <summary>
		/// Gap between a parent step and its children; it defaults to 48.
		/// </summary>
		public static readonly DependencyProperty StepPaddingProperty =
			DependencyProperty.Register("StepPadding", typeof(double), typeof(QueryPlanStepsPanel), new PropertyMetadata(48.0));

		public double StepPadding
		{
			get { return Convert.ToDouble(GetValue(StepPaddingProperty)); }
			set { SetValue(StepPaddingProperty, value); }
		}

		/// <summary>
		/// Rebuilt on every measure pass and read by ArrangeOverride; it holds entries in Children
		/// order.
		/// </summary>
		private readonly List<LayoutData> layoutdata = new List<LayoutData>();

		protected override Size MeasureOverride(Size constraint)
		{
			layoutdata.Clear();

			// Measuring with infinite space makes each DesiredSize the element's natural size.
			var constraints = new Size(double.PositiveInfinity, double.PositiveInfinity);
			foreach (UIElement child in Children)
			{
				child.Measure(constraints);

				var content = child as ContentPresenter;
				if (content == null) continue;
				var planStep = content.Content as QueryPlanStepModel;
				if (planStep == null) continue;

				layoutdata.Add(new LayoutData(child, planStep));
			}

			var desiredDimensions = new Size(0, 0);
			// A parent's X and Y are read as set so far, so a parent that comes after its child in
			// Children still holds the default 0.
			foreach (var data in layoutdata)
			{
				// This is null for a root, or when the parent has no layout entry; both cases
				// place the step at (0,0).
				var parent = layoutdata.FromQueryPlanStepModel(data.Step.Parent);
				// Example: a parent at X 0 and width 120 puts the child at X 168 with the default
				// padding.
				var x = parent == null ? 0 : parent.X + parent.DesiredSize.Width + StepPadding;
				var y = parent == null ? 0 : DetermineYWithRespectToSiblings(parent, data);

				var destination = data.InitializeDestination(x, y);

				if (destination.X + destination.Width > desiredDimensions.Width) desiredDimensions.Width = destination.X + destination.Width;
				if (destination.Y + destination.Height > desiredDimensions.Height) desiredDimensions.Height = destination.Y + destination.Height;
			}

			// Both dimensions take the larger extent; for example, 400 by 150 is reported as 400
			// by 400.
			var square = Math.Max(desiredDimensions.Width, desiredDimensions.Height);
			return new Size(square, square);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			foreach (var data in layoutdata)
			{
				data.Element.Arrange(data.Destination);
			}
			// Returns the offered size unchanged; each element keeps the rectangle from measure.
			return finalSize;
		}

		private double DetermineYWithRespectToSiblings(LayoutData parent, LayoutData item)
		{
			// Example: for the third child, if the first two subtrees are 60 and 30 high, its Y is
			// parent.Y + 90. Every earlier sibling needs a layout entry.
			var heightsOfSiblingsBefore = parent.Step.Children
				.TakeWhile(x => x != item.Step)
				.Select(layoutdata.FromQueryPlanStepModel)
				.Select(layout => layout.DesiredHeightIncludingChildren(layoutdata))
				.Sum();

			return heightsOfSiblingsBefore + parent.Y;
		}

		/// <summary>
		/// Pairs a rendered element with its step model and holds its computed position and cached
		/// subtree height.
		/// </summary>
		public class LayoutData
		{
			private readonly UIElement element;
			private readonly QueryPlanStepModel step;
			private Rect? destination;
			/// <summary>
			/// The cache is valid for one measure pass, because layoutdata is rebuilt each time.
			/// </summary>
			private double? desiredHeightIncludingChildren;

			public LayoutData(UIElement element, QueryPlanStepModel step)
			{
				this.element = element;
				this.step = step;
			}

			public Size DesiredSize { get { return Element.DesiredSize; } }

			public UIElement Element { get { return element; } }

			public QueryPlanStepModel Step { get { return step; } }

			public double X { get; set; }

			public double Y { get; set; }

			public Rect Destination
			{
				get
				{
					if (destination.HasValue) return destination.Value;
					// The rectangle exists only after InitializeDestination has run during
					// measure.
					throw new Exception("The destination rectangle has not been initialized. Call InitializeDestination(x,y) first.");
				}
			}

			public Rect InitializeDestination(double x, double y)
			{
				X = x;
				Y = y;

				destination = new Rect(x, y, DesiredSize.Width, DesiredSize.Height);
				return destination.Value;
			}

			/// <summary>
			/// Subtree height is the larger of the step's own height and the sum of its children's
			/// subtree heights, so for example own 40 with children 30 and 25 gives 55, and a leaf
			/// gives its own height.
			/// </summary>
			public double DesiredHeightIncludingChildren(IList<LayoutData> layouts)
			{
				if (desiredHeightIncludingChildren.HasValue) return desiredHeightIncludingChildren.Value;

				var heightOfChildren = step.Children
					.Select(layouts.FromQueryPlanStepModel)
					.Select(layout => layout.DesiredHeightIncludingChildren(layouts))
					.Sum();

				desiredHeightIncludingChildren = Math.Max(heightOfChildren, DesiredSize.Height);
				return desiredHeightIncludingChildren.Value;
			}
		}
	}
}
