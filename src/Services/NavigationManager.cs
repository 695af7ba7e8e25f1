/*
 * Provides keyboard navigation over a grid of WPF tab-control panes, plus helpers for stepping
 * through lists. A pane joins the grid through the attached Pane property. Its "row,column[,key]"
 * value adds it to a static row list when it loads and removes it when it unloads; the optional
 * key lets the pane be reached directly. Initialize hooks KeyUp on a root element and routes Tab,
 * arrow and I/J/K/L keys to pane, tab and list movement. All state is static, so there is a single
 * grid and current pane for the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using AqiStar;

namespace SolsaVels.Profiler.Client.Services
{
	public class NavigationManager
	{
		public static DependencyProperty PaneProperty = DependencyProperty.RegisterAttached("Pane", typeof(string), typeof(NavigationManager), new PropertyMetadata(PaneChanged));

		/// <summary>
		/// Panes reachable directly by their shortcut key.
		/// </summary>
		private static readonly Dictionary<Key, TabControl> _specialPanes = new Dictionary<Key, TabControl>();
		/// <summary>
		/// Row index to that row's panes, ordered by column index at load time.
		/// </summary>
		private static readonly Dictionary<int, List<TabControl>> _panes = new Dictionary<int, List<TabControl>>();
		private static int _row;
		private static int _column;
		private static TabControl _currentPane;
		/// <summary>
		/// Set while Focus runs, so the pane GotFocus handler does not react to focus moves made
		/// here.
		/// </summary>
		private static bool _isFocusing;

		public static void SetPane(DependencyObject d, string value)
		{
			d.SetValue(PaneProperty, value);
		}

		public static string GetPane(DependencyObject d)
		{
			return d.GetValue(PaneProperty) as string;
		}

		/// <summary>
		/// Moves right, then wraps to column 0 of the next row, then back to row 0. Example: row 0
		/// holds 2 panes and row 1 holds 1. From (0,1) this goes to (1,0), and from (1,0) it goes
		/// to (0,0). The current row must be registered.
		/// </summary>
		public static void NextPane()
		{
			_column++;
			if (_column < _panes[_row].Count)
			{
				Focus(_panes[_row][_column]);
				return;
			}
			_column = 0;
			_row++;
			if (_panes.ContainsKey(_row))
			{
				var panes = _panes[_row];
				if (_column < panes.Count)
				{
					Focus(_panes[_row][_column]);
					return;
				}
			}
			_row = 0;
			Focus(_panes[_row][_column]);
		}

		/// <summary>
		/// Moves left, then to the last column of the previous row. Before row 0 it wraps to the
		/// last entry the dictionary enumerates. If the previous row is empty, the column becomes
		/// -1 and the wrap is used.
		/// </summary>
		public static void PreviousPane()
		{
			_column--;
			if (_column < _panes[_row].Count && _column >= 0)
			{
				Focus(_panes[_row][_column]);
				return;
			}
			_row--;
			if (_row >= 0)
			{
				var panes = _panes[_row];
				_column = panes.Count - 1;
				if (_column >= 0)
				{
					Focus(panes[_column]);
					return;
				}
			}
			var pair = _panes.Last();
			_row = pair.Key;
			_column = pair.Value.Count - 1;
			Focus(_panes[_row][_column]);
		}

		public static void NextTab()
		{
			if (_currentPane == null)
				return;
			SelectNextItem(_currentPane);
			FocusTab(_currentPane);
		}

		public static void PreviousTab()
		{
			if (_currentPane == null)
				return;
			SelectPreviousItem(_currentPane);
			FocusTab(_currentPane);
		}

		public static void MoveDown()
		{
			if (_currentPane == null)
				return;
			var selector = FindSelector(_currentPane);
			if (selector == null)
				return;
			// This acts only when focus is outside the list: it focuses the list and moves its
			// selection. Once focus is inside, the call does nothing.
			if (selector.IsKeyboardFocusWithin == false)
			{
				selector.Focus();
				SelectNextItem(selector);
			}
		}

		public static void MoveUp()
		{
			if (_currentPane == null)
				return;
			var selector = FindSelector(_currentPane);
			if (selector == null)
				return;
			if (selector.IsKeyboardFocusWithin == false)
			{
				selector.Focus();
				SelectPreviousItem(selector);
			}
		}

		private static void SelectNextItem(Selector selector)
		{
			// Clamps at the last item. On an empty list, Count - 1 is -1, which clears the
			// selection.
			selector.SelectedIndex = Math.Min(selector.SelectedIndex + 1, selector.Items.Count - 1);
		}

		private static void SelectPreviousItem(Selector selector)
		{
			// Clamps at 0, or at -1 when the list is empty.
			selector.SelectedIndex = Math.Max(selector.SelectedIndex - 1, selector.Items.Count > 0 ? 0 : -1);
		}

		/// <summary>
		/// An item not in the list has index -1, so GetNext returns the first item. At the last
		/// item it returns the current one.
		/// </summary>
		public static T GetNext<T>(IList<T> items, T currentItem)
		{
			int currentIndex = items.IndexOf(currentItem);
			int nextIndex = currentIndex + 1;
			if (nextIndex < items.Count)
				return items[nextIndex];
			return currentItem;
		}

		/// <summary>
		/// At the first item, or for an item not in the list (index -1, previous -2), the current
		/// item is returned.
		/// </summary>
		public static T GetPrevious<T>(IList<T> items, T currentItem)
		{
			int currentIndex = items.IndexOf(currentItem);
			int previousIndex = currentIndex - 1;
			if (previousIndex >= 0)
				return items[previousIndex];
			return currentItem;
		}

		public static void Initialize(FrameworkElement observable, TabControl initialPane)
		{
			Focus(initialPane);
			observable.KeyUp += (s, e) =>
			{
				if (e.Key == Key.Tab)
				{
					// Only Shift alone moves backward; Shift combined with another modifier moves
					// forward.
					if (Keyboard.Modifiers == ModifierKeys.Shift)
						PreviousPane();
					else
						NextPane();
					e.Handled = true;
				}
				else if (e.Key == Key.Right || e.Key == Key.L)
				{
					NextTab();
					e.Handled = true;
				}
				else if (e.Key == Key.Left || e.Key == Key.J)
				{
					PreviousTab();
					e.Handled = true;
				}
				else if (e.Key == Key.Down || e.Key == Key.K)
				{
					MoveDown();
					e.Handled = true;
				}
				else if (e.Key == Key.Up || e.Key == Key.I)
				{
					MoveUp();
					e.Handled = true;
				}
				else
				{
					TabControl anchor;
					// Unbound keys are looked up among the shortcut panes. FixUpFocus syncs the
					// row and column first, so later Tab presses continue from that pane.
					if (_specialPanes.TryGetValue(e.Key, out anchor))
					{
						FixUpFocus(anchor);
						Focus(anchor);
						e.Handled = true;
					}
				}
			};
		}

		private static void Focus(TabControl pane)
		{
			_currentPane = pane;
			_currentPane.Focus();
			FocusTab(_currentPane);
		}

		/// <summary>
		/// Records the pane as current and finds its grid position. If the pane is not registered,
		/// the previous row and column are kept.
		/// </summary>
		private static void FixUpFocus(TabControl pane)
		{
			_currentPane = pane;
			foreach (var row in _panes)
			{
				if (row.Value.Contains(_currentPane))
				{
					_row = row.Key;
					_column = row.Value.IndexOf(_currentPane);
					break;
				}
			}
		}

		private static void FocusTab(TabControl pane)
		{
			if (pane == null)
				return;
			if (pane.SelectedItem == null && pane.Items.Count > 0)
				pane.SelectedItem = pane.Items[0];

			var item = pane.SelectedItem;
			// The selected item may be a TabItem itself or a data item whose container comes from
			// the generator. It is null if no container exists yet.
			var tab = item as TabItem ?? pane.ItemContainerGenerator.ContainerFromItem(item) as TabItem;
			if (tab != null && tab.IsFocused == false)
				tab.Focus();
		}

		private static void PaneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue == null || e.NewValue == e.OldValue)
				return;
			var pane = d as TabControl;
			if (pane == null)
				return;
			// Parts may be separated by comma, space, semicolon or colon. For example, "1,2,F3"
			// gives row 1, column 2 and key F3. Fewer than two parts fails at indexing.
			var components = ((string)e.NewValue).Split(new []{',',' ',';',':'}, StringSplitOptions.RemoveEmptyEntries);
			var row = int.Parse(components[0]);
			var column = int.Parse(components[1]);
			var specialKey = string.Empty;
			if (components.Length == 3)
				specialKey = components[2];
			ConfigurePane(pane, row, column, specialKey);
		}

		private static void ConfigurePane(TabControl pane, int row, int column, string specialKey)
		{
			var key = Key.None;
			if (string.IsNullOrEmpty(specialKey) == false)
			{
				key = (Key)Enum.Parse(typeof(Key), specialKey);
			}
			// Registration waits for Loaded. Insert needs the column to be at most the row's
			// current count, so lower columns of a row must load first.
			pane.Loaded += (d, e) =>
			{
				GetOrCreateRow(row).Insert(column, pane);
				if (key != Key.None)
					_specialPanes[key] = pane;
			};

			pane.Unloaded += (d, e) =>
			{
				GetOrCreateRow(row).Remove(pane);
				if(key != Key.None)
					_specialPanes.Remove(key);
			};

			// Focus arriving from the AqiStar TextBox or during Focus is ignored. Otherwise the
			// grid position is updated, and unless the source is a ListBoxItem, focus is moved to
			// the pane's selected tab.
			pane.GotFocus += (s, e) =>
			{
				if (e.OriginalSource is AqiStar.TextBox)
					return;

				if (_isFocusing)
					return;

				FixUpFocus(pane);

				if (e.OriginalSource is ListBoxItem)
					return;

				_isFocusing = true;
				Focus(pane);
				_isFocusing = false;
			};
		}

		private static List<TabControl> GetOrCreateRow(int row)
		{
			if (_panes.TryGetValue(row, out var result) == false)
			{
				result = new List<TabControl>();
				_panes[row] = result;
			}
			return result;
		}

		/// <summary>
		/// Breadth-first search for the nearest Selector below the parent. The parent is skipped,
		/// which matters because a TabControl is itself a Selector.
		/// </summary>
		private static Selector FindSelector(DependencyObject parent)
		{
			var queue = new Queue<DependencyObject>();
			var childCount = VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < childCount; i++)
			{
				queue.Enqueue(VisualTreeHelper.GetChild(parent, i));
			}
			while (queue.Count > 0)
			{

				var item = queue.Dequeue();

				if (item is Selector)
					return (Selector)item;
				childCount = VisualTreeHelper.GetChildrenCount(item);
				for (int i = 0; i < childCount; i++)
				{
					queue.Enqueue(VisualTreeHelper.GetChild(item, i));
				}
			}
			return null;
		}
	}
}
