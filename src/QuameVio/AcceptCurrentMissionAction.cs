/*
 * Runs the shared collection-action enter logic, then finishes right away without doing anything
 * else.
 */
using HutongGames.PlayMaker;
using QuameVio;
using QuameVio.BubbleShooter;

namespace QuameVio
{

namespace Lannodex
{

[ActionCategory("Collection")]
public class AcceptCurrentMissionAction : CollectionAction
{

	public override void OnEnter()
	{
		base.OnEnter();
		Finish();
	}

}
}
}
