using System;
using UnityEngine.Purchasing;

namespace QuameVio.Purchasing
{
    /// <summary>
    /// Checks a purchase's receipt before its goods are granted.
    /// </summary>
    public interface IReceiptValidator
    {
        void Validate(Product validatingProduct, Action<bool, Product> handleValidationComplete);

        void CancelRequest();
    }
}
