/*
 * Holds one store product's details in a single shape, whichever source it came from. Each
 * constructor fills a different subset of fields from a plain id and price, a GoogleSkuInfo or a
 * ProductData, and leaves the rest null or zero. ToString formats a few of the fields for logging.
 */
using System.Collections.Generic;
using UnityEngine;
using Prime31;
using com.amazon.device.iap.cpt;

public class StoreProductData
{
	public string productIdentifier;
	public string title;
	public string description;
	public string price;
	public string priceString;
	public string currencySymbol;
	public string currencyCode;
	public string formattedPrice;
	public string type;
	public long priceAmountMicros;
	public string countryCode;
	public string downloadContentVersion;
	public bool downloadable;
	public List<long> downloadContentLengths = new List<long>();

	/// <summary>
	/// Both price and formattedPrice get the same given string.
	/// </summary>
	public StoreProductData(string _productIdentifier, string _price)
	{
		productIdentifier = _productIdentifier;
		price = _price;
		formattedPrice = _price;
	}

	public StoreProductData(GoogleSkuInfo prod)
	{
		productIdentifier = prod.productId;
		title = prod.title;
		type = prod.type;
		description = prod.description;
		currencyCode = prod.priceCurrencyCode;
		priceAmountMicros = prod.priceAmountMicros;
		// Converts micros to units, so 1990000 micros gives 1.99 as a float string.
		price = (prod.priceAmountMicros * .000001f).ToString();
		priceString = prod.price;
		formattedPrice = prod.price;
	}

	public StoreProductData(ProductData productData)
	{
		productIdentifier = productData.Sku;
		title = productData.Title;
		type = productData.ProductType;
		description = productData.Description;
		// Only formattedPrice is set here, so price and currencyCode stay null and print empty in
		// ToString.
		formattedPrice = productData.Price;
		
		// The product is logged in debug builds only.
		if (UnityEngine.Debug.isDebugBuild)
		{
			Debug.Log(ToString());
		}
	}
	
	public override string ToString()
	{
		return string.Format("[IAPProduct[: productId: {0}, title: {1}, price: {2}, description: {3}, priceCurrencyCode: {4}]",
		                     productIdentifier,
		                     title,
		                     price,
		                     description,
		                     currencyCode);
	}
}
