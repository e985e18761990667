namespace ELLERA.Common.Helpers
{
    public static class BaseUtilities
    {
        /// <summary>
        /// Height of one row of buttons or fields, as DialogBaseView.GOOD_ROW_HEIGHT.
        /// </summary>
        public const int SingleRowHeight = 48;
    }
}
