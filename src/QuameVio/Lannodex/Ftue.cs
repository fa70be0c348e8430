/*
 * Serializable description of one tutorial step, read through Newtonsoft JSON attributes. It names
 * the prefab to show and holds target/data pairs for texts, placements and images. It also sets
 * when the step opens and what closes it, which inputs stay allowed, and which cohorts see it.
 * Field initializers supply the values when the JSON omits a field.
 */
using Newtonsoft.Json;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex {
	[System.Serializable]
	public class Ftue {
		[JsonProperty] public string name = string.Empty;
		[JsonProperty] public string prefabName = "FtueOnePanelPopup";
		[JsonProperty] public FtueTuple[] textKeys = new FtueTuple[0];
		[JsonProperty] public FtueTuple[] placements = new FtueTuple[0];
		[JsonProperty] public FtueTuple[] images = new FtueTuple[0];
		[JsonProperty] public OpenCondition openCondition = OpenCondition.TURN;
		[JsonProperty] public string openConditionParam = string.Empty;
		/// <summary>
		/// By default a step closes on a tap or on timeout.
		/// </summary>
		[JsonProperty] public CloseCondition[] closeConditions = new CloseCondition[] {CloseCondition.TAP, CloseCondition.TIMEOUT};
		[JsonProperty] public InputLocker.Inputs[] allowedInputs = new InputLocker.Inputs[0];
		/// <summary>
		/// Defaults to the single cohort "CONTROL".
		/// </summary>
		[JsonProperty] public string[] ftueCohort = new string[] {"CONTROL"};
		[JsonProperty] public bool showScrim = false;
		[JsonProperty] public int levelNumber = 0;
		public bool shown = false;
		public int shownCount = 0;
		[JsonProperty] public string addBooster;
		[JsonProperty] public bool saveCompleteImmediately;
		[JsonProperty] public int obstacleId;

		public enum OpenCondition {
			START,
			TURN,
			FOLLOWUP,
			SUPER_FULL,
			FREEZE,
			LOW_BUBBLES,
			SECOND_CHANCE,
			SUPER_ACTIVATED
		}

		public enum CloseCondition {
			ACTION,
			FIRST_ACTION,
			SUPERFILLTOGGLE,
			STARSHOWERTOGGLE,
			MOREBUBBLESTOGGLE,
			TAP,
			TIMEOUT,
			TURN_END,
			TAP_SUPER
		}
		
		[System.Serializable]
		public class FtueTuple {
			[JsonProperty] public string target = "missing";
			[JsonProperty] public string data = "missing";
		}
	}
}
