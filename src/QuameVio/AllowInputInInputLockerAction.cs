/*
 * On enter, replaces InputLocker's static set of allowed inputs with the value chosen on this
 * action, then finishes.
 */
using HutongGames.PlayMaker;
using QuameVio;
using QuameVio.BubbleShooter;

namespace QuameVio
{

namespace Lannodex
{

[ActionCategory("Collection")]
public class AllowInputInInputLockerAction : CollectionAction
{

	public InputLocker.Inputs inputToAllow;

	public override void OnEnter()
	{
		base.OnEnter();
		InputLocker.allowedInputs = inputToAllow;
		Finish();
	}

}
}
}
