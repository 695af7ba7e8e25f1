// Stand-in for Caliburn.PresentationFramework (Caliburn 1.x, which no registry serves): the
// Message.Attach attached property that wires a Button or MenuItem click to a method of its
// DataContext, honouring the [Preview] guard and [Dependencies] of that method.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Caliburn.PresentationFramework.Filters;

namespace Caliburn.PresentationFramework
{
	/// <summary>
	/// Usage: cal:Message.Attach="MethodName". A click calls the named method on the DataContext;
	/// a method with a parameter gets the element's CommandParameter. A [Preview("CanX")] guard is
	/// called first (with the same argument when it takes one) and a false result cancels the call;
	/// with [Dependencies(...)] the guard also sets IsEnabled whenever one of those properties changes.
	/// </summary>
	public static class Message
	{
		public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
			"Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

		private static readonly DependencyProperty ActionProperty = DependencyProperty.RegisterAttached(
			"Action", typeof(ActionMessage), typeof(Message), new PropertyMetadata(null));

		public static string GetAttach(DependencyObject element)
		{
			return (string)element.GetValue(AttachProperty);
		}

		public static void SetAttach(DependencyObject element, string value)
		{
			element.SetValue(AttachProperty, value);
		}

		private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var element = d as FrameworkElement;
			if (element == null)
				return;
			var action = (ActionMessage)element.GetValue(ActionProperty);
			if (action == null)
			{
				action = new ActionMessage(element);
				element.SetValue(ActionProperty, action);
			}
			action.MethodName = (string)e.NewValue;
			action.Refresh();
		}

		private class ActionMessage
		{
			private readonly FrameworkElement element;
			private readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> subscriptions =
				new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();

			public ActionMessage(FrameworkElement element)
			{
				this.element = element;
				element.AddHandler(element is MenuItem ? MenuItem.ClickEvent : ButtonBase.ClickEvent, new RoutedEventHandler(OnClick));
				element.DataContextChanged += (sender, e) => Refresh();
			}

			public string MethodName { get; set; }

			private void OnClick(object sender, RoutedEventArgs e)
			{
				// A click bubbling up from a nested element (a sub menu item) is not ours.
				if (!ReferenceEquals(e.Source, element))
					return;
				var target = element.DataContext;
				var method = FindMethod(target, MethodName);
				if (method == null)
					return;
				var guard = FindGuard(target, method);
				if (guard != null && !(bool)guard.Invoke(target, Arguments(guard)))
					return;
				method.Invoke(target, Arguments(method));
			}

			/// <summary>Re-subscribes to the [Dependencies] of the method and re-evaluates IsEnabled.</summary>
			public void Refresh()
			{
				if (!element.Dispatcher.CheckAccess())
				{
					element.Dispatcher.BeginInvoke(new Action(Refresh));
					return;
				}
				foreach (var subscription in subscriptions)
					subscription.Key.PropertyChanged -= subscription.Value;
				subscriptions.Clear();

				var target = element.DataContext;
				var method = FindMethod(target, MethodName);
				var guard = FindGuard(target, method);
				var dependencies = method == null ? null : method.GetCustomAttribute<DependenciesAttribute>();
				if (guard == null || dependencies == null)
					return;
				foreach (var path in dependencies.PropertyPaths)
					Observe(target, path.Split('.'), 0);
				element.IsEnabled = (bool)guard.Invoke(target, Arguments(guard));
			}

			private void Observe(object source, string[] path, int index)
			{
				var observable = source as INotifyPropertyChanged;
				if (observable == null)
					return;
				PropertyChangedEventHandler handler = (sender, e) =>
				{
					if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == path[index])
						Refresh();
				};
				observable.PropertyChanged += handler;
				subscriptions.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(observable, handler));
				if (index + 1 < path.Length)
				{
					var property = source.GetType().GetProperty(path[index]);
					if (property != null)
						Observe(property.GetValue(source, null), path, index + 1);
				}
			}

			private object[] Arguments(MethodInfo method)
			{
				var arguments = new object[method.GetParameters().Length];
				var commandSource = element as ICommandSource;
				if (arguments.Length > 0 && commandSource != null)
					arguments[0] = commandSource.CommandParameter;
				return arguments;
			}

			private static MethodInfo FindMethod(object target, string name)
			{
				if (target == null || string.IsNullOrEmpty(name))
					return null;
				return target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
					.FirstOrDefault(m => m.Name == name);
			}

			private static MethodInfo FindGuard(object target, MethodInfo method)
			{
				var preview = method == null ? null : method.GetCustomAttribute<PreviewAttribute>();
				return preview == null ? null : FindMethod(target, preview.MethodName);
			}
		}
	}
}
