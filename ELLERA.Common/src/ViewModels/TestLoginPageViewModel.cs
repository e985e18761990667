/*
 * Exposes three read-only page mode flags, where login mode starts true and add mode and version
 * display start false.
 */
using Xamarin.Forms;
using ELLERA.Common.Helpers;
using Android.OS;

namespace ELLERA.Common.ViewModels
{
    public class TestLoginPageViewModel
    {
        bool _IsInAddMode;
        const bool ENABLE_SHOW_VERSION_IN_LOGIN_MODE = true;
        bool _IsInShowVersion;
        bool _IsInLoginMode = true;
    
        public TestLoginPageViewModel()
        {
        }

        /// <summary>
        /// Read-only, so callers can check the mode but can't change it here.
        /// </summary>
        public bool IsInAddMode
        {
            get { return _IsInAddMode; }
        }

        public bool IsInLoginMode
        {
            get { return _IsInLoginMode; }
        }
      
        public bool IsInShowVersion
        {
            get { return _IsInShowVersion; }
        }
    }
}
