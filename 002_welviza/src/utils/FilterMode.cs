/*
 * Lists the image filtering modes: none, linear, bilinear and box.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace welviza.utils
{
    public enum FilterMode
    {
        None,
        Linear,
        Bilinear,
        Box,
    }
}
