/*
 * A Frame subclass that adds no behavior, usable as a distinct type.
 */
namespace ELLERA.Common.Helpers
{
    public class LeftFrame : Xamarin.Forms.Frame
    {
        public LeftFrame()
        {
        }
    }
}
