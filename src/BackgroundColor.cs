using System;
using UnityEngine;

/// <summary>The reward popup's colours for one kind of reward sequence.</summary>
[Serializable]
public class BackgroundColor
{
    public RewardSequenceType rewardSequenceType;
    public Color backgroundColor;
    public Color bottomColor;
    public Color particleSystem1StartColor;
    public Color particleSystem1EndColor;
    public Color particleSystem2StartColor;
    public Color particleSystem2EndColor;
    public Color particleSystem3StartColor;
    public Color particleSystem3EndColor;
}
