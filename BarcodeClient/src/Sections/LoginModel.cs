/*
 * Holds the user name and password entered for login; each setter goes through the base class's
 * SetProperty, and both values stay null until first set.
 */
using Garnovo.BarcodeClient;

namespace BarcodeClient.Sections
{
    public class LoginModel : NotifyPropertyChangedBase
    {
        private string userNameField;
        private string passwordField;

        public string Username
        {
            get
            {
                return userNameField;
            }

            set
            {
                SetProperty(ref userNameField, value);
            }
        }

        public string Password
        {
            get
            {
                return passwordField;
            }

            set
            {
                SetProperty(ref passwordField, value);
            }
        }
    }
}
