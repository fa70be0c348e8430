/*
 * Keeps one-shot static flags, one per booster type, that mark the next increment check for that
 * booster as blocked.
 */
using UnityEngine;

public class RewardedBoosterHelper : MonoBehaviour
{
	private static bool blockAimlineIncrement;
	private static bool blockMoreBubblesIncrement;
	private static bool blockQueueExtendIncrement;
	private static bool blockSuperFillIncrement;
	private static bool blockRainbowBubbleIncrement;

	/// <summary>
	/// Reading a flag also clears it, so each SetBlockincrement call blocks at most one later
	/// check. Types not listed in the switch always return false.
	/// </summary>
	public static bool ShouldBlockIncrement ( BoosterType type )
	{
		switch ( type )
		{

		case BoosterType.MoreBubbles:
			bool moreBubblesBlocked = blockMoreBubblesIncrement;
			blockMoreBubblesIncrement = false;
			return moreBubblesBlocked;

		case BoosterType.QueueExtend:
			bool queueExtendBlocked = blockQueueExtendIncrement;
			blockQueueExtendIncrement = false;
			return queueExtendBlocked;

		case BoosterType.RainbowBubble:
			bool rainbowBubbleBlocked = blockRainbowBubbleIncrement;
			blockRainbowBubbleIncrement = false;
			return rainbowBubbleBlocked;

		case BoosterType.SuperFill:
			bool superFillBlocked = blockSuperFillIncrement;
			blockSuperFillIncrement = false;
			return superFillBlocked;
		}

		return false;
	}

	/// <summary>
	/// Setting a flag that is already set changes nothing; repeated calls still block only one
	/// check. Types not listed are ignored.
	/// </summary>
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
			 blockSuperFillIncrement = true;
			break;
		}
	}
}
