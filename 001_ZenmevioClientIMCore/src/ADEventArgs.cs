/*
 * Event data holding a text, a URL string and an image as public fields.
 */
using System;

public class ADEventArgs:EventArgs
{
    public string text;
    public string url;
    public System.Drawing.Image images;
    public ADEventArgs()
    {
    }
}
