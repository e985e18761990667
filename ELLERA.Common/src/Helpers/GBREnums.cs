namespace ELLERA.Common.Helpers
{
    public class GBREnums
    {
        /// <summary>
        /// How a dialog ends; the names are the texts of its buttons.
        /// </summary>
        public enum ActionStatus
        {
            Cancel,
            Done
        }
    }
}
