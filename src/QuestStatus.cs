using System;

/// <summary>
/// The saved state of one active quest: its id, its progress and whether the player has seen it.
/// </summary>
[Serializable]
public class QuestStatus
{
    public string id;
    public int progress;
    public bool seen;
}
