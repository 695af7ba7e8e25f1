/*
 * What a dialog presenter needs of its window: DialogWindow implements it. It sits in the root
 * namespace because its users import no common namespace below it.
 */
namespace SolsaVels.Profiler.Client
{
	public interface IDialogWindow
	{
		object DataContext { get; set; }
		string Title { get; set; }
		bool? ShowDialog();
		void Close(bool dialogResult);
		void Dispose();
	}
}
