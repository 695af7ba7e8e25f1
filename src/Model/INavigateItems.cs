/*
 * Contract for moving to the next or the previous item.
 */
namespace SolsaVels.Profiler.Client.Model
{
	public interface INavigateItems
	{
		void NextItem();

		void PreviousItem();
	}
}
