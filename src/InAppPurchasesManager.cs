using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The store: its products and the purchases that the shop's buy buttons start. The result of a
/// purchase goes to the callbacks the shop sets.
/// </summary>
public class InAppPurchasesManager : MonoBehaviour
{
	private Action<Product>	m_purchaseSuccess;
	private Action<Product>	m_purchaseFailure;

	public static InAppPurchasesManager	Instance	{ get; private set; }
	public List<Product>				Products	{ get; private set; }

	private void Awake()
	{
		Instance	= this;
		Products	= new List<Product>();
	}

	/// <summary>
	/// The store is asked for its products once the scene is set up.
	/// </summary>
	private void Start()
	{
		StoreStandIn.FetchProducts(OnProductsFetched);
	}

	public void SetActionCallbacks(Action<Product> _success, Action<Product> _failure)
	{
		m_purchaseSuccess	= _success;
		m_purchaseFailure	= _failure;
	}

	/// <summary>
	/// Buys the product with this store id (a buy button passes it).
	/// </summary>
	public void BuyProductID(string _productId)
	{
		Product product = Products.Find(p => p.definition.id == _productId);
		if (product == null)
		{
			Debug.Log("BuyProductID: product not found: " + _productId);
			if (m_purchaseFailure != null)
				m_purchaseFailure(null);
			return;
		}

		StoreStandIn.InitiatePurchase(product, _paid => OnPurchaseResult(product, _paid));
	}

	private void OnProductsFetched(List<Product> _products)
	{
		Products = _products ?? new List<Product>();
	}

	private void OnPurchaseResult(Product _product, bool _paid)
	{
		Action<Product> callback = _paid ? m_purchaseSuccess : m_purchaseFailure;
		if (callback != null)
			callback(_product);
	}
}
