/*
 * When its object starts, it asks the shared ABTesting instance to fetch the level-testing CSV.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class ABTestingCheck : MonoBehaviour
	{
		void Start()
		{
			ABTesting.Instance.CheckCdnForUpdatedBubbleCounts();
		}
	}

}
