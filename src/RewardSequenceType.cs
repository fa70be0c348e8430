/// <summary>What a reward was given for.</summary>
public enum RewardSequenceType
{
    SECONDCHANCE,
    HEFTYSCHALLENGE,
    SEASONAL,
    DAILY_GIFT,
    PAPAQUEST,
    IAP,
    VIDEO_AD,
    PINNEDQUEST,
    DAILY_BONUS,
    MISSION,
    MINIMAP,
    OTHER
}
