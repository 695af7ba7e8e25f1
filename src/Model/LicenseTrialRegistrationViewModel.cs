/*
 * Holds the trial registration form's full name, email and company for binding. It exposes a
 * validation message for each required field plus an overall validity flag. Each setter raises
 * change notifications for its field and for the computed values that depend on it, so bound views
 * re-read the messages and IsValid.
 */
namespace SolsaVels.Profiler.Client.Model
{
    public class LicenseTrialRegistrationViewModel : ViewModelBase
    {
        private string fullName;
        private string email;
        private string company;
        
        public string FullName
        {
            get
            {
                return fullName;
            }
            set
            {
                fullName = value;
                NotifyOfPropertyChange("FullName");
                // The computed properties have no setters, so their changes must be announced from
                // the setters of the fields they read.
                NotifyOfPropertyChange("FullNameValidation");
                NotifyOfPropertyChange("IsValid");
            }
        }

        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                email = value;
                NotifyOfPropertyChange("Email");
                NotifyOfPropertyChange("EmailValidation");
                NotifyOfPropertyChange("IsValid");
            }
        }

        public string Company
        {
            get
            {
                return company;
            }
            set
            {
                company = value;
                // Company is optional: it has no validation and does not affect IsValid.
                NotifyOfPropertyChange("Company");
            }
        }

        public string FullNameValidation
        {
            get
            {
                if (ModelValidator.EmptyOrNullValidator(FullName))
                    return ModelValidator.EmptyOrNullFail("FullName");

                return null;
            }
        }

        public string EmailValidation
        {
            get
            {
                if (ModelValidator.EmptyOrNullValidator(Email))
                    return ModelValidator.EmptyOrNullFail("Email");
                // Runs only after the empty check; a true result from EmailValidator produces the
                // email failure message.
                if (ModelValidator.EmailValidator(Email))
                    return ModelValidator.EmailFail("Email");

                return null;
            }
        }
        /// <summary>
        /// True only when both messages are null, that is, the name is not empty and the email
        /// passes both checks.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return 
                    EmailValidation == null &&
                    FullNameValidation == null;
            }
        }
    }
}
