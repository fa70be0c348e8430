using System;
using System.Collections.Generic;

namespace QuameVio.Lannodex
{
    /// <summary>The tiles a straight walk from one tile's centre to another's crosses.</summary>
    public static class LineOverlapCheck
    {
        /// <summary>
        /// Every tile the segment between the two centres touches, both ends included; a step
        /// that passes exactly through a corner takes the two tiles beside it too.
        /// </summary>
        public static List<int2> GetSquaresInPath(int2 start, int2 end)
        {
            var squares = new List<int2> { start };
            int dx = Math.Abs(end.x - start.x), dy = Math.Abs(end.y - start.y);
            int stepX = Math.Sign(end.x - start.x), stepY = Math.Sign(end.y - start.y);
            int x = start.x, y = start.y;
            for (int ix = 0, iy = 0; ix < dx || iy < dy;)
            {
                int decision = (1 + 2 * ix) * dy - (1 + 2 * iy) * dx;
                if (decision == 0)
                {
                    squares.Add(new int2(x + stepX, y));
                    squares.Add(new int2(x, y + stepY));
                    x += stepX;
                    y += stepY;
                    ix++;
                    iy++;
                }
                else if (decision < 0)
                {
                    x += stepX;
                    ix++;
                }
                else
                {
                    y += stepY;
                    iy++;
                }
                squares.Add(new int2(x, y));
            }
            return squares;
        }
    }
}
