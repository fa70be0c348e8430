/*
 * Forwards receipt checks to the shared IapVerification instance and reports each result back
 * together with the product that was checked.
 */
namespace QuameVio.Lannodex
{
	using System;

	using Purchasing;

	using Sony;

	using UnityEngine.Purchasing;

	public class LannodexReceiptValidator : IReceiptValidator
	{
		public void Validate(Product validatingProduct, Action<bool, Product> handleValidationComplete)
		{
			// Without a callback no one can receive the result, so verification is not started.
			if (handleValidationComplete == null)
			{
				LogIt.Error(this, "Cannot announce validation results.");
				return;
			}

			// IapVerification reports only a bool, so this wrapper adds the product back to fit
			// the two-argument callback.
			var forwardValidationMessage = new Action<bool>((isValid) => handleValidationComplete(isValid, validatingProduct));
			IapVerification.Instance.Verify(validatingProduct, forwardValidationMessage);
		}

		public void CancelRequest()
		{
			// Sets a flag on the shared verifier rather than on any one request.
			IapVerification.Instance.DoCancelRequest = true;
		}
	}
}
