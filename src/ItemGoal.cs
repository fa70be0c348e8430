/*
 * Holds a named item goal with target and current counts; two goals are equal only when all three
 * fields match, while the hash uses just the name.
 */
using System;

public struct ItemGoal : IEquatable<ItemGoal>
{
	public string itemName;
	public int totalQuantity;
	public int currentQuantity;

	public ItemGoal(ItemGoal toClone)
	{
		itemName = toClone.itemName;
		totalQuantity = toClone.totalQuantity;
		currentQuantity = toClone.currentQuantity;
	}

	public override int GetHashCode()
	{
		return itemName != null ? itemName.GetHashCode() : 0;
	}

	public bool Equals(ItemGoal other)
	{
		return itemName == other.itemName && totalQuantity == other.totalQuantity && currentQuantity == other.currentQuantity;
	}
}
