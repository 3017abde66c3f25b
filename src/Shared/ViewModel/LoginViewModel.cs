/*
 * Holds user name and password text for binding. Each setter goes through Set, which raises
 * PropertyChanged only when the value changes.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace ZenneTia.TordaBex.Optimize.Shared.ViewModel
{
    public class LoginViewModel : ViewModelBase
    {
       
        private string userNameText;
        public string UserNameText
        {
            get => userNameText;
            set => Set(ref userNameText, value);
        }

        private string passwordText;
        public string PasswordText
        {
            get => passwordText;
            set => Set(ref passwordText, value);
        }
      
        public LoginViewModel()
        {
           
        }
    }
}
