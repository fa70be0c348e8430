using System;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// What a tutorial lets the player touch: while it holds, every other input is locked; Reset
    /// frees them all.
    /// </summary>
    public static class InputLocker
    {
        [Flags]
        public enum Inputs
        {
            NONE = 0,
            PLAY_LEVEL = 1,
            STARSHOWERPREGAME = 2,
            SUPERFILLPREGAME = 4,
            MOREBUBBLESPREGAME = 8,
            DECORATIONPURCHASE = 16,
            ALL = -1
        }

        public static Inputs allowedInputs = Inputs.ALL;

        public static bool IsLocked(Inputs input)
        {
            return (allowedInputs & input) == Inputs.NONE;
        }

        public static void Reset()
        {
            allowedInputs = Inputs.ALL;
        }
    }
}
