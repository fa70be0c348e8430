/*
 * Adds the colour mask to the base save data under "color": Load parses the stored name over the
 * base data and keeps the current colour if the key is absent, and GetSaveData writes the mask's
 * ToString, the same name form Load reads back.
 */
using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    /// <summary>A bubble with a colour, saved under "color" by its name ("red", or "red, blue").</summary>
    public class ColoredBubbleBase : BaseBubble
    {
        private const string ColorKey = "color";

        public override void Load(Dictionary<string, object> saveData)
        {
            base.Load(saveData);
            object color;
            if (saveData.TryGetValue(ColorKey, out color))
            {
                bubbleColorMask = (BubbleColorMask)Enum.Parse(typeof(BubbleColorMask), Convert.ToString(color));
            }
        }

        public override Dictionary<string, object> GetSaveData()
        {
            Dictionary<string, object> saveData = base.GetSaveData();
            saveData[ColorKey] = bubbleColorMask.ToString();
            return saveData;
        }
    }
}
