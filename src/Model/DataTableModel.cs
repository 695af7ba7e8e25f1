/*
 * Wraps a DataTable and raises a change notification when the table is swapped, but not when its
 * rows change.
 */
using System.Data;

namespace SolsaVels.Profiler.Client.Model
{
	public class DataTableModel : SelectionBase
	{
		public DataTableModel(DataTable table)
		{
			InnerTable = table;
		}

		private DataTable _innerTable;
		public DataTable InnerTable
		{
			get
			{
				return _innerTable;
			}
			set
			{
				_innerTable = value;
				NotifyOfPropertyChange("InnerTable");
			}
		}
	}
}
