/// <summary>
/// Boosters, and the other rewards a chest or a store item can grant.
/// </summary>
public enum BoosterType
{
    None,
    Undefined,
    SuperFill,
    SuperFillInLevel,
    MoreBubbles,
    StarShower,
    RainbowBubble,
    VerticalZap,
    HorizontalZap,
    ColorClear,
    QueueExtend,
    CoinsSingle,
    ExtraHearts,
    UnlimitedHearts,
    NPCUnlock
}
