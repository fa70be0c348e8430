/*
 * Plain data holder for a store product's id, price text, title, description, micro-unit price and
 * currency code.
 */
using UnityEngine;


namespace Prime31
{
	public class GoogleSkuInfo
	{
		public string productId;
		public string price;
		public string title;
		public string description;
        public string priceAmountMicros;
        public string priceCurrencyCode;
	}
}
