using System.Drawing;

namespace fg
{
    /// <summary>
    /// Default colours used when drawing through MyGraphics.
    /// </summary>
    public static class MyGraphicsDefault
    {
        public static class Colors
        {
            /// <summary>
            /// Light blue row highlight; the same as ColorTable.TreeViewColors.SelectedBackColor.
            /// </summary>
            public static Color SelectedBack = Color.FromArgb(182, 232, 253);
            public static Color TreeviewFore = Color.Black;
            public static Color TreeviewSelectedFore = Color.Black;
            /// <summary>
            /// Mood and status text drawn after or below a contact's name.
            /// </summary>
            public static Color TreeviewPresenceFore = Color.Gray;
        }
    }
}
