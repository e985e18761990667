// Ids of the Android resources in this folder, as the Android build generates them into the app.
namespace MobileApp
{
    public partial class Resource
    {
        public partial class Layout
        {
            public const int Tabbs = 2130903040;
            public const int Toolbar = 2130903041;
        }

        public partial class Style
        {
            public const int AppTheme = 2131034112;
        }
    }
}
