/*
 * Dialog view-model holding one message text that raises change notification. The parameterless
 * constructor pairs it with a new MessageBoxView.
 */
using SolsaVels.Profiler.Client.Views;

namespace SolsaVels.Profiler.Client.Model
{
	public class MessagePresenter : DialogPresenter
	{
		private string _message;

		public MessagePresenter(IDialogWindow view)
			: base(view)
		{
		}

		public MessagePresenter()
			: this(new MessageBoxView())
		{
		}

		public string Message
		{
			get { return _message; }
			set
			{
				_message = value;
				NotifyOfPropertyChange(() => Message);
			}
		}
	}
}
