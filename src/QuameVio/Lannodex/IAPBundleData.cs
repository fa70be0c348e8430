/*
 * Immutable bundle entry read from JSON or the inspector: a bundle id matched against a store SKU,
 * an optional minimum app version, and the booster reward that comes with it.
 */
namespace QuameVio.Lannodex
{
	using Newtonsoft.Json;

	using UnityEngine;

	[System.Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public struct IAPBundleData
	{
		[JsonProperty("bundleId")]
		[SerializeField]
		private string m_bundleId;

		/// <summary>
		/// Compared with the app version as a System.Version; an empty value means there is no
		/// minimum.
		/// </summary>
		[JsonProperty("minVersion")]
		[SerializeField]
		private string m_minVersion;

		[JsonProperty("bundleReward")]
		[SerializeField]
		private BoosterTouple m_bundleReward;

		public IAPBundleData(string _bundleId, string _minVersion, BoosterTouple _bundleReward)
		{
			m_bundleId = _bundleId;
			m_minVersion = _minVersion;
			m_bundleReward = _bundleReward;
		}

		public string BundleId
		{
			get { return m_bundleId; }
		}
		
		public string MinVersion
		{
			get { return m_minVersion; }
		}

		public BoosterTouple BundleReward
		{
			get { return m_bundleReward; }
		}
	}
}
