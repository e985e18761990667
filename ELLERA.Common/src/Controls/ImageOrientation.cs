namespace Common.Controls.Enums
{
    /// <summary>
    /// Where an ImageButton puts its image relative to its text.
    /// </summary>
    public enum ImageOrientation
    {
        Left,
        Top,
        Right,
        Bottom,
        TextOverlay
    }
}
