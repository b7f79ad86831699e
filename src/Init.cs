/*
 * Defines the Soomla store catalogue: four non-consumable donor tiers and no currencies, goods,
 * packs or categories. It also defines a startup component that sets screen scaling, keeps the
 * device awake, initialises the store and loads the menu scene from the Wwise bank loader's
 * callback.
 */
using UnityEngine;
using System;
using Soomla.Store;

public class ShineAssets : IStoreAssets {
	public const string BRONZE_ITEM_ID = "bronze.product.id";
	public const string SILVER_ITEM_ID = "silver.product.id";
	public const string GOLD_ITEM_ID = "gold.product.id";
	public const string PLATINUM_ITEM_ID = "platinum.product.id";

	/// <summary>
	/// Each tier uses its product id both as the store item id and as the market id, with the
	/// listed price.
	/// </summary>
	public static NonConsumableItem BRONZE = new NonConsumableItem(
		"Bronze Donor",
		"Unlock the full game as a Bronze Donor",
		BRONZE_ITEM_ID,
		new PurchaseWithMarket(new MarketItem(BRONZE_ITEM_ID, MarketItem.Consumable.NONCONSUMABLE, 0.99)));
	public static NonConsumableItem SILVER = new NonConsumableItem(
		"Silver Donor",
		"Unlock the full game as a Silver Donor",
		SILVER_ITEM_ID,
		new PurchaseWithMarket(new MarketItem(SILVER_ITEM_ID, MarketItem.Consumable.NONCONSUMABLE, 4.99)));
	public static NonConsumableItem GOLD = new NonConsumableItem(
		"Gold Donor",
		"Unlock the full game as a Gold Donor",
		GOLD_ITEM_ID,
		new PurchaseWithMarket(new MarketItem(GOLD_ITEM_ID, MarketItem.Consumable.NONCONSUMABLE, 9.99)));
	public static NonConsumableItem PLATINUM = new NonConsumableItem(
		"Platinum Donor",
		"Unlock the full game as a Platinum Donor",
		PLATINUM_ITEM_ID,
		new PurchaseWithMarket(new MarketItem(PLATINUM_ITEM_ID, MarketItem.Consumable.NONCONSUMABLE, 19.99)));

	/**
	 * Implementation of IStoreAssets.GetVersion
	 */
	public int GetVersion() {
		return 0;
	}

	/**
	 * Implementation of IStoreAssets.GetCurrencies
	 */
	public VirtualCurrency[] GetCurrencies() {
		return new VirtualCurrency[]{};
	}

	/**
	 * Implementation of IStoreAssets.GetGoods
	 */
	public VirtualGood[] GetGoods() {
		return new VirtualGood[]{};
	}

	/**
	 * Implementation of IStoreAssets.GetCurrencyPacks
	 */
	public VirtualCurrencyPack[] GetCurrencyPacks() {
		return new VirtualCurrencyPack[]{};
	}

	/**
	 * Implementation of IStoreAssets.GetCategories
	 */
	public VirtualCategory[] GetCategories() {
		return new VirtualCategory[]{};
	}

	public NonConsumableItem[] GetNonConsumableItems() {
		return new NonConsumableItem[]{BRONZE, SILVER, GOLD, PLATINUM};
	}
}

public class Init : MonoBehaviour {
	public static bool retina;
	public static float retinaMultiplier = 1;

	public string menuLevel;

	void Awake(){
		GameObject go = GameObject.Find ("WwiseGlobal");
		// Loading the menu waits for the bank loader's OnLoad callback. If WwiseGlobal is missing,
		// Find returns null and this line throws.
		go.GetComponent<AkMemBankLoader>().OnLoad = this.go;
	}

	void go(){
		Application.LoadLevel(menuLevel);
	}

	void Start(){
		// Screens wider than 1280 pixels get a 1.5 multiplier that GUI code scales sizes by; for
		// example, a 44-wide button becomes 66.
		retina = Screen.width > 1280;
		retinaMultiplier = retina ? 1.5f : 1;
		Screen.sleepTimeout = -1;
		Screen.fullScreen = true;

		try {
			SoomlaStore.Initialize(new ShineAssets());
		} catch(Exception e) {
			// Store setup failures are only logged, so startup continues without the store.
			Debug.LogException(e);
		}
	}
}
