namespace ELLERA.Common.Views
{
    /// <summary>
    /// The part of an LRC toolbar a view is docked in.
    /// </summary>
    public enum LRCPosition
    {
        Left,
        Center,
        Right
    }
}
