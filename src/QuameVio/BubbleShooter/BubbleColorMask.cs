using System;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// The colours of a bubble, as flags: a plain bubble has one, a rainbow bubble several.
    /// </summary>
    [Flags]
    public enum BubbleColorMask
    {
        colorless = 0,
        red = 1,
        yellow = 2,
        green = 4,
        teal = 8,
        blue = 16,
        purple = 32
    }
}
