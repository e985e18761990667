/*
 * A Frame subclass that adds no behavior, usable as a distinct type.
 */
namespace ELLERA.Common.Helpers
{
    public class RightFrame : Xamarin.Forms.Frame
    {
        public RightFrame()
        {
        }
    }
}
