/*
 * A value-type pair of ints with component-wise addition and subtraction, equality on both
 * components, and an implicit conversion to Vector2.
 */
using System;
using UnityEngine;

/// <summary>
/// A pair of ints: a tile position or size on the placemat.
/// </summary>
[Serializable]
public struct int2 : IEquatable<int2>
{
    public int x;
    public int y;

    /// <summary>
    /// Both components get the same value, so int2(3) is (3, 3).
    /// </summary>
    public int2(int value)
    {
        x = value;
        y = value;
    }

    public int2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static bool operator ==(int2 a, int2 b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(int2 a, int2 b)
    {
        return !(a == b);
    }

    public static int2 operator +(int2 a, int2 b)
    {
        return new int2(a.x + b.x, a.y + b.y);
    }

    public static int2 operator -(int2 a, int2 b)
    {
        return new int2(a.x - b.x, a.y - b.y);
    }

    public static implicit operator Vector2(int2 value)
    {
        return new Vector2(value.x, value.y);
    }

    public bool Equals(int2 other)
    {
        return this == other;
    }

    public override bool Equals(object other)
    {
        // The type pattern returns false for null or any other type instead of throwing.
        return other is int2 value && this == value;
    }

    public override int GetHashCode()
    {
        // Multiplication binds before XOR, so x is scaled by 397 first: (1, 2) hashes to 397 ^ 2 =
        // 399, while (2, 1) hashes to 794 ^ 1 = 795.
        return x * 397 ^ y;
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ")";
    }
}
