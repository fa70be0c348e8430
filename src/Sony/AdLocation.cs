namespace Sony
{
    /// <summary>Where in the game a rewarded video is offered.</summary>
    public enum AdLocation
    {
        SECONDCHANCE,
        OUTOFHEARTS,
        INGAMEBOOSTER,
        PRELEVELBOOSTER,
        PRERANDOMBOOSTER,
        COLLECTIONCOINS
    }
}
