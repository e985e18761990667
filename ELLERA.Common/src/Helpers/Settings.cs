namespace ELLERA.Common.Helpers
{
    public static class Settings
    {
        /// <summary>
        /// Width of a dialog pop-up on a tablet, in percent of the screen's width.
        /// </summary>
        public const double ScreenPercentageDialogPopUps = 75;
    }
}
