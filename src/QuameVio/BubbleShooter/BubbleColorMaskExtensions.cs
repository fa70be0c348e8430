/*
 * Reads colour masks as sets of the six colours: it counts the bits that are set, tests them and
 * lists them.
 */
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    public static class BubbleColorMaskExtensions
    {
        /// <summary>
        /// All six colours; HasColor and IsEverything ignore any bit outside this mask.
        /// </summary>
        private const BubbleColorMask Everything = BubbleColorMask.red | BubbleColorMask.yellow | BubbleColorMask.green |
                                                   BubbleColorMask.teal | BubbleColorMask.blue | BubbleColorMask.purple;

        /// <summary>How many colours the mask holds.</summary>
        public static int GetLength(this BubbleColorMask mask)
        {
            int length = 0;
            foreach (BubbleColorMask color in mask.GetEnumerable())
            {
                length++;
            }
            return length;
        }

        /// <summary>Whether the two masks share any colour.</summary>
        public static bool IsColor(this BubbleColorMask mask, BubbleColorMask other)
        {
            // False whenever either mask is colorless.
            return (mask & other) != BubbleColorMask.colorless;
        }

        public static bool HasColor(this BubbleColorMask mask)
        {
            return (mask & Everything) != BubbleColorMask.colorless;
        }

        public static bool IsSingleColor(this BubbleColorMask mask)
        {
            // Colorless masks and multi-colour masks both give false.
            return mask.GetLength() == 1;
        }

        public static bool IsEverything(this BubbleColorMask mask)
        {
            return (mask & Everything) == Everything;
        }

        /// <summary>Each single colour of the mask, in the enum's order.</summary>
        public static IEnumerable<BubbleColorMask> GetEnumerable(this BubbleColorMask mask)
        {
            // Doubles from red (1) up to purple (32) and stops at 64; red|blue yields red then
            // blue, so GetLength gives 2.
            for (var color = BubbleColorMask.red; color <= BubbleColorMask.purple; color = (BubbleColorMask)((int)color << 1))
            {
                if ((mask & color) != BubbleColorMask.colorless)
                {
                    yield return color;
                }
            }
        }
    }
}
