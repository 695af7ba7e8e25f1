// Stand-in for Caliburn.PresentationFramework (Caliburn 1.x, which no registry serves): an
// observable collection whose changes run on the UI thread, so views bound to it may be fed from
// background threads.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Caliburn.Core.Invocation;

namespace Caliburn.PresentationFramework
{
	public interface IObservableCollection<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged
	{
	}

	[Serializable]
	public class BindableCollection<T> : ObservableCollection<T>, IObservableCollection<T>
	{
		public BindableCollection()
		{
		}

		public BindableCollection(IEnumerable<T> collection)
			: base(collection)
		{
		}

		protected override void InsertItem(int index, T item)
		{
			Execute.OnUIThread(() => base.InsertItem(index, item));
		}

		protected override void SetItem(int index, T item)
		{
			Execute.OnUIThread(() => base.SetItem(index, item));
		}

		protected override void RemoveItem(int index)
		{
			Execute.OnUIThread(() => base.RemoveItem(index));
		}

		protected override void MoveItem(int oldIndex, int newIndex)
		{
			Execute.OnUIThread(() => base.MoveItem(oldIndex, newIndex));
		}

		protected override void ClearItems()
		{
			Execute.OnUIThread(() => base.ClearItems());
		}
	}
}
