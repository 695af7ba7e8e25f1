/*
 * Plain holder of a parameter's name, value and type as strings, with no change notification.
 */
namespace SolsaVels.Profiler.Client.Model
{
	public class DisplayParameter
	{
		private string name;
		private string value;
		private string type;

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Value
		{
			get { return value; }
			set { this.value = value; }
		}

		public string Type
		{
			get { return type; }
			set { type = value; }
		}
	}
}
