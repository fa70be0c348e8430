/*
 * Serializable record pairing an item id with singular and plural display names.
 */
using UnityEngine;

[System.Serializable]
public class MissionItemInfo
{
	public string itemId;
	public string prettyNameSingular;
	public string prettyNamePlural;
}
