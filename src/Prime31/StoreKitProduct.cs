using System.Runtime.CompilerServices;
using QuameVio.BubbleShooter;
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;

namespace Prime31
{
	public class StoreKitProduct
	{
		public string productIdentifier;
		/// <summary>
		/// This is display text that already includes the currency symbol in the store's format.
		/// </summary>
		public string formattedPrice; // "$0.99" or "0,99€" or whatever country/currency the store is in
		public string price; // raw string so there is no leading/trailing whitespace pieces
		public string title;
		public string description;
		public string countryCode;
		public string currencyCode;
	}

}
