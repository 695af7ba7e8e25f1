/*
 * Bindable row for one configured connection, holding its connection string, assembly path and
 * definition, with each setter raising a change notification.
 */
using SolsaVels.Profiler.BackEnd.Infrastructure.Connections;

namespace SolsaVels.Profiler.Client.Model.Connections
{
	public class ConnectionViewModel : SelectionBase
	{
		private string connectionString;
		private string fullPathToAssembly;
		private IConnectionDefinition definition;

		public string ConnectionString
		{
			get { return connectionString; }
			set
			{
				connectionString = value;
				NotifyOfPropertyChange("ConnectionString");
			}
		}

		public IConnectionDefinition Definition
		{
			get { return definition; }
			set
			{
				definition = value;
				NotifyOfPropertyChange("Definition");
				// A non-null definition also supplies the row's DisplayName; null leaves the
				// previous name in place.
				if (definition != null)
					DisplayName = definition.DisplayName;
			}
		}

		public string FullPathToAssembly
		{
			get { return fullPathToAssembly; }
			set
			{
				fullPathToAssembly = value;
				NotifyOfPropertyChange("FullPathToAssembly");
			}
		}

		public bool IsExternalConnection
		{
			get
			{
				// False when Definition is null.
				return (Definition is IExternalConnectionDefinition);
			}
		}
	}
}
