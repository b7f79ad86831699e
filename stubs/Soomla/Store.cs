// Stand-in for the Soomla store (billing): no market is reached. It keeps the catalogue and answers every
// purchase unpaid: OnMarketPurchaseStarted at once, OnMarketPurchaseCancelled half a second later. Only a test's
// own call (StoreInventory.MarkOwned) makes an item owned.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Soomla.Store {
	public interface IStoreAssets {
		int GetVersion();
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
		VirtualCurrencyPack[] GetCurrencyPacks();
		VirtualCategory[] GetCategories();
		NonConsumableItem[] GetNonConsumableItems();
	}

	public class VirtualCurrency { }
	public class VirtualGood { }
	public class VirtualCurrencyPack { }
	public class VirtualCategory { }

	public class MarketItem {
		public enum Consumable { NONCONSUMABLE, CONSUMABLE }

		public string ProductId;
		public Consumable consumable;
		public double Price;

		public MarketItem(string productId, Consumable consumable, double price) {
			ProductId = productId;
			this.consumable = consumable;
			Price = price;
		}
	}

	public class PurchaseWithMarket {
		public MarketItem MarketItem;

		public PurchaseWithMarket(MarketItem marketItem) { MarketItem = marketItem; }
	}

	public class PurchasableVirtualItem {
		public string Name, Description, ItemId;
		public PurchaseWithMarket PurchaseType;
	}

	public class NonConsumableItem : PurchasableVirtualItem {
		public NonConsumableItem(string name, string description, string itemId, PurchaseWithMarket purchaseType) {
			Name = name;
			Description = description;
			ItemId = itemId;
			PurchaseType = purchaseType;
		}
	}

	public static class StoreEvents {
		public static Action<PurchasableVirtualItem, string, string, string> OnMarketPurchase;
		public static Action<PurchasableVirtualItem> OnMarketPurchaseStarted;
		public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
		public static Action<string> OnUnexpectedErrorInStore;
	}

	public static class StoreInventory {
		static HashSet<string> owned = new HashSet<string>();

		public static bool NonConsumableItemExists(string itemId) { return owned.Contains(itemId); }

		internal static void MarkOwned(string itemId) { owned.Add(itemId); }
	}

	public static class SoomlaStore {
		static IStoreAssets assets;

		public static void Initialize(IStoreAssets storeAssets) { assets = storeAssets; }

		public static void BuyMarketItem(string productId, string payload) {
			var item = assets == null ? null : assets.GetNonConsumableItems().FirstOrDefault(i => i.PurchaseType.MarketItem.ProductId == productId);
			if (item == null) {
				if (StoreEvents.OnUnexpectedErrorInStore != null) StoreEvents.OnUnexpectedErrorInStore("No market item with id " + productId);
				return;
			}
			if (StoreEvents.OnMarketPurchaseStarted != null) StoreEvents.OnMarketPurchaseStarted(item);
			// The cancel comes from this object's Update, so it arrives only while Engine.Step
			// runs frames. Real Soomla answers from the platform's billing service.
			new GameObject("StoreEvents").AddComponent<MarketAnswer>().item = item;
		}
	}

	/// <summary>The market's answer, half a second after the purchase began: cancelled.</summary>
	class MarketAnswer : MonoBehaviour {
		internal PurchasableVirtualItem item;
		float waited;

		void Update() {
			waited += Time.unscaledDeltaTime;
			if (waited < 0.5f) return;
			if (StoreEvents.OnMarketPurchaseCancelled != null) StoreEvents.OnMarketPurchaseCancelled(item);
			Destroy(gameObject);
		}
	}
}
