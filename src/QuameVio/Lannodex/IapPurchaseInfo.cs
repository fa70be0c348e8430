using System;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// One in-app purchase, known by when it was made.
    /// </summary>
    [Serializable]
    public class IapPurchaseInfo
    {
        public DateTime date;
    }
}
