// Stand-in for Unity's service packages: UnityEngine.Analytics (CustomEvent prints "[Analytics] ..."),
// UnityEngine.Assertions (namespace only) and UnityEngine.Purchasing (Unity IAP). For the store itself
// there is StoreStandIn (not Unity API), a billing stand-in in place of Unity IAP's store controller:
// it sells the products in its Catalog (the host fills it, as the project's IAP catalog would) and
// answers every purchase unpaid unless a test sets StoreStandIn.Paid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string _customEventName)
		{
			return CustomEvent(_customEventName, null);
		}

		public static AnalyticsResult CustomEvent(string _customEventName, IDictionary<string, object> _eventData)
		{
			string data = _eventData == null ? string.Empty : " " + string.Join(", ", _eventData.Select(p => p.Key + "=" + p.Value));
			Console.WriteLine("[Analytics] CustomEvent " + _customEventName + data);
			return AnalyticsResult.Ok;
		}
	}
}

namespace UnityEngine.Assertions
{
	public static class Assert { }
}

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }

	public class ProductDefinition
	{
		public ProductDefinition(string _id, ProductType _type) { id = storeSpecificId = _id; type = _type; }

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string _priceString, string _title, string _description, string _currencyCode, decimal _localizedPrice)
		{
			localizedPriceString = _priceString;
			localizedTitle = _title;
			localizedDescription = _description;
			isoCurrencyCode = _currencyCode;
			localizedPrice = _localizedPrice;
		}

		public string localizedPriceString { get; private set; }
		public string localizedTitle { get; private set; }
		public string localizedDescription { get; private set; }
		public string isoCurrencyCode { get; private set; }
		public decimal localizedPrice { get; private set; }
	}

	public class Product
	{
		public Product(ProductDefinition _definition, ProductMetadata _metadata)
		{
			definition = _definition;
			metadata = _metadata;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get { return true; } }
		public string receipt { get; internal set; }
		public bool hasReceipt { get { return receipt != null; } }
		public string transactionID { get; internal set; }
	}

	public static class StoreStandIn
	{
		// The products the store sells; empty until the host or a test adds some.
		public static readonly List<Product> Catalog = new List<Product>();

		// false: every purchase fails (unpaid). Only a test sets it.
		public static bool Paid { get; set; }

		public static void AddProduct(string _id, ProductType _type, string _price = "$0.99")
		{
			Catalog.Add(new Product(new ProductDefinition(_id, _type), new ProductMetadata(_price, _id, string.Empty, "USD", 0m)));
		}

		public static void FetchProducts(Action<List<Product>> _onFetched)
		{
			Console.WriteLine("[Purchasing] FetchProducts: " + Catalog.Count + " products");
			_onFetched?.Invoke(new List<Product>(Catalog));
		}

		public static void InitiatePurchase(Product _product, Action<bool> _onResult)
		{
			Console.WriteLine("[Purchasing] InitiatePurchase " + _product.definition.id + (Paid ? ": paid" : ": unpaid"));
			if (Paid)
			{
				_product.transactionID = Guid.NewGuid().ToString("N");
				_product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + _product.transactionID + "\"}";
			}
			_onResult?.Invoke(Paid);
		}
	}
}
