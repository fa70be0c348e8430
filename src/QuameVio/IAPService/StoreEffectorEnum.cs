namespace QuameVio.IAPService
{
    /// <summary>What happened in the coin store, for analytics.</summary>
    public enum StoreEffectorEnum
    {
        OPEN,
        PURCHASE,
        CLOSE,
        FAIL
    }
}
