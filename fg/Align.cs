namespace fg
{
    /// <summary>
    /// Horizontal placement of an image or a line of text inside a rectangle.
    /// </summary>
    public enum AlignH
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// Vertical placement of an image inside a rectangle.
    /// </summary>
    public enum AlignV
    {
        Top,
        Center,
        Bottom
    }
}
