/*
 * Holds one static design-mode switch that starts on and, once turned off, stays off for the
 * process.
 */
namespace ELLERA.Common.Pages
{
    public static class DesignTimeHelper
    {
        // Turn this to false to disable showing fake data, when designing for the 1st time. Afterwards, leave it on, to make your design porcess easier.
        public static bool DesignModeOn { get; private set; } = true;
        public static void TurnOffDesignMode()
        {
            DesignModeOn = false;
        }
    }
}
