// Stand-in for Unity's service packages: UnityEngine.Analytics (CustomEvent prints "[Analytics] ..."),
// UnityEngine.Assertions (namespace only) and UnityEngine.Purchasing (Unity IAP). For the store itself
// there is StoreStandIn (not Unity API), a billing stand-in in place of Unity IAP's store controller:
// its catalog holds no products, and it answers every purchase unpaid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }

	public static class Analytics
	{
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
	public class ProductDefinition
	{
		public string id { get; private set; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; private set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
	}

	public static class StoreStandIn
	{
		public static void FetchProducts(Action<List<Product>> _onFetched)
		{
			Console.WriteLine("[Purchasing] FetchProducts: 0 products");
			_onFetched?.Invoke(new List<Product>());
		}

		public static void InitiatePurchase(Product _product, Action<bool> _onResult)
		{
			Console.WriteLine("[Purchasing] InitiatePurchase " + _product.definition.id + ": unpaid");
			_onResult?.Invoke(false);
		}
	}
}
