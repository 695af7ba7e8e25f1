/*
 * Dialog presenter that edits a session's name. It starts from the name as translated by the
 * current profile, and RenameSession hands the edited name to the session model.
 */
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Model.Sessions;
using SolsaVels.Profiler.Client.Views;

namespace SolsaVels.Profiler.Client.Model
{
    public class RenameSessionPresenter : DialogPresenter
    {
        private readonly SessionModel sessionModel;
        private string sessionName;

        public RenameSessionPresenter(IDialogWindow view, SessionModel sessionModel)
            : base(view)
        {
            this.sessionModel = sessionModel;
            SessionName = Profile.Current.Translate(sessionModel.Name);
        }

        public string SessionName
        {
            get { return sessionName; }
            set
            {
                sessionName = value;
                NotifyOfPropertyChange("SessionName");
            }
        }

        public void RenameSession()
        {
            // Null or empty input leaves the session untouched, so clearing the box and confirming
            // does nothing.
            if (string.IsNullOrEmpty(SessionName))
                return;
            sessionModel.RenameByUser(sessionName);
        }
    }
}
