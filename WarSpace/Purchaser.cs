/*
 * Sells the game's in-app products through Prime31's Google billing plugin. Awake registers a
 * single instance that survives scene loads, hooks the plugin's inventory and purchase events, and
 * asks the store about the listed products. The inventory answer fills a price table and raises
 * OnProductListChanged. PurchaseItem remembers one pending product and callback, and the next
 * purchase event reports to that callback through Finish with the product and a PurchaseResult.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Prime31;

/// <summary>
/// The game's in-app purchases over Google billing.
/// </summary>
public class Purchaser : MonoBehaviour
{
	public enum PurchaseResult
	{
		Success,
		Error,
		Violation
	}
	
	public static Purchaser Instance;
	
	static readonly string[] products = { "shipyardslot2", "shipyardslot3", "premiumship1", "premiumship2", "premiumship3", "premiumship4", "premiumship5" };
	
	// Billing's answers: item already owned, and the purchase's signature failed verification
	const int ResponseItemAlreadyOwned = 7;
	const int ResponseVerificationFailed = -1003;
	
	public Component PurchaseViolation;
	
	public event Action OnProductListChanged;
	
	/// <summary>
	/// Holds only the products the last inventory answer listed, keyed by product id. Until that
	/// answer arrives, ProductAvailability is false and GetProductPrice gives "-" for every
	/// product.
	/// </summary>
	readonly Dictionary<string, string> prices = new Dictionary<string, string>();
	string pendingProduct;
	Action<string, PurchaseResult> pendingCallback;
	
	void Awake()
	{
		Instance = this;
		DontDestroyOnLoad( gameObject );
		
		GoogleIABManager.queryInventorySucceededEvent += OnInventory;
		GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;
		
		GoogleIAB.queryInventory( products );
	}
	
	void OnDestroy()
	{
		GoogleIABManager.queryInventorySucceededEvent -= OnInventory;
		GoogleIABManager.purchaseSucceededEvent -= OnPurchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent -= OnPurchaseFailed;
	}
	
	public bool ProductAvailability( string product )
	{
		return prices.ContainsKey( product );
	}
	
	public string GetProductPrice( string product )
	{
		string price;
		return prices.TryGetValue( product, out price ) ? price : "-";
	}
	
	/// <summary>
	/// Only one purchase is tracked at a time: calling again before the first finishes replaces its
	/// product and callback.
	/// </summary>
	public void PurchaseItem( string product, Action<string, PurchaseResult> callback )
	{
		pendingProduct = product;
		pendingCallback = callback;
		GoogleIAB.purchaseProduct( product );
	}
	
	void OnInventory( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
	{
		prices.Clear();
		foreach( GoogleSkuInfo sku in skus )
			prices[ sku.productId ] = sku.price;
		
		if( OnProductListChanged != null )
			OnProductListChanged();
	}
	
	void OnPurchaseSucceeded( GooglePurchase purchase )
	{
		Finish( purchase.productId, PurchaseResult.Success );
	}
	
	void OnPurchaseFailed( string error, int response )
	{
		// an owned product was paid for already: the game hands it over (a premium ship is consumed once delivered)
		if( response == ResponseItemAlreadyOwned )
			Finish( pendingProduct, PurchaseResult.Success );
		else
			Finish( pendingProduct, response == ResponseVerificationFailed ? PurchaseResult.Violation : PurchaseResult.Error );
	}
	
	void Finish( string product, PurchaseResult result )
	{
		// The pending state is cleared before the callback runs, so a callback that starts another
		// PurchaseItem keeps its new pending state.
		Action<string, PurchaseResult> callback = pendingCallback;
		pendingProduct = null;
		pendingCallback = null;
		
		if( callback != null )
			callback( product, result );
	}
}
