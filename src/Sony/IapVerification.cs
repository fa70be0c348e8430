/*
 * Checks a product's receipt by parsing it as JSON and comparing its TransactionID field with the
 * product's transactionID. A null product, a product without a receipt, or a receipt that is not
 * valid JSON counts as invalid. The check runs synchronously, and the callback is skipped when
 * DoCancelRequest is true at the end.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing;

namespace Sony
{
    /// <summary>
    /// Verifies a purchase's receipt: it must be the store's receipt for that very transaction.
    /// A cancelled request answers nothing.
    /// </summary>
    public class IapVerification
    {
        private static IapVerification s_instance;

        public static IapVerification Instance
        {
            get { return s_instance ?? (s_instance = new IapVerification()); }
        }

        public bool DoCancelRequest { get; set; }

        public void Verify(Product product, Action<bool> callback)
        {
            // The flag is reset first so a cancel set before this call does not swallow this
            // request's answer.
            DoCancelRequest = false;
            bool isValid = false;
            if (product != null && product.hasReceipt)
            {
                try
                {
                    // A receipt without TransactionID casts to null and cannot match a non-null
                    // transactionID, so it is invalid.
                    isValid = (string)JObject.Parse(product.receipt)["TransactionID"] == product.transactionID;
                }
                catch (Newtonsoft.Json.JsonException)
                {
                    isValid = false;
                }
            }
            if (!DoCancelRequest)
            {
                callback(isValid);
            }
        }
    }
}
