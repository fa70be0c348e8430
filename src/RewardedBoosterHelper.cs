using UnityEngine;

/// <summary>
/// Single-use flags: SetBlockincrement arms one for a booster type, and the next
/// ShouldBlockIncrement for that type returns true and clears it.
/// </summary>
public class RewardedBoosterHelper : MonoBehaviour
{
	/// <summary>
	/// AimLine has a flag but no case in either method, so for that type ShouldBlockIncrement
	/// always returns false.
	/// </summary>
	private static bool blockAimlineIncrement;
	private static bool blockMoreBubblesIncrement;
	private static bool blockQueueExtendIncrement;
	private static bool blockSuperFillIncremenet;
	private static bool blockRainbowBubbleIncrement;

	public static bool ShouldBlockIncrement ( BoosterType type )
	{
		switch ( type )
		{

		case BoosterType.MoreBubbles:
			bool value1 = blockMoreBubblesIncrement;
			blockMoreBubblesIncrement = false;
			return value1;

		case BoosterType.QueueExtend:
			bool value2 = blockQueueExtendIncrement;
			blockQueueExtendIncrement = false;
			return value2;

		case BoosterType.RainbowBubble:
			bool value3 = blockRainbowBubbleIncrement;
			blockRainbowBubbleIncrement = false;
			return value3;

		case BoosterType.SuperFill:
			bool value4 = blockSuperFillIncremenet;
			blockSuperFillIncremenet = false;
			return value4;
		}

		return false;
	}

	public static void SetBlockincrement ( BoosterType type )
	{
		switch ( type )
		{
		
		case BoosterType.MoreBubbles:
			 blockMoreBubblesIncrement = true;
			break;

		case BoosterType.QueueExtend:
			 blockQueueExtendIncrement = true;
			break;

		case BoosterType.RainbowBubble:
			 blockRainbowBubbleIncrement = true;
			break;

		case BoosterType.SuperFill:
			 blockSuperFillIncremenet = true;
			break;
		}
	}
}
