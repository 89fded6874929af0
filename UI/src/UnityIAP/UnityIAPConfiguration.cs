/*
 * Holds the store configuration: the iOS SKU, the Google Play public key, the billing platform
 * chosen from the running platform, and the list of purchasable items. It converts to and from
 * JSON with the keys below, each item through PurchasableItem's own JSON methods. AddItem puts new
 * items in both inventory and newItems. getItemById looks items up by Id, and the filter
 * properties return new lists, so callers can change those lists without changing inventory.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using AdvancedInspector;
using UnityEngine.Purchasing;

namespace UnityIAP
{
	[Serializable]
	[AdvancedInspector(ShowScript = false)]
	public class UnityIAPConfiguration : ScriptableObject
	{
		protected static javax.json.JsonBuilderFactory JsonFactory = new javax.json.JsonBuilderFactory();
		protected const string IOSSKU_KEY = "iOSSKU";
		protected const string GOOGLE_PUBLIC_KEY = "googlePublicKey";
		protected const string INVENTORY_KEY = "inventory";

		private const string CONFIGURATION_ASSET_PATH = "Assets/IAP/";
		private const string PURCHASABLE_ASSET_PATH = "Assets/IAP/Purchasables/";
        private const string CONFIGURATION_NAME = "UnityIAP_Configuration";

        public const string UNITYIAP_XML_INVENTORY_PATH = "Assets/IAP/Resources/unityiapInventory.xml";
        public const string UNITYIAP_JSON_INVENTORY_PATH = "Assets/IAP/Resources/unityiapInventory.json.txt";

		[HideInInspector]
        public BillingPlatform currentPlatform;
		[HideInInspector]
		public BillingPlatform androidBillingPlatform;
		[Inspect]
		[ReadOnly]
		public string iOSSKU;
		[Inspect]
		[ReadOnly]
		public string GooglePlayPublicKey;
        [HideInInspector]
        public bool amazonSandboxEnabled;

		[Inspect]
		[SerializeField]
        public List<PurchasableItem> inventory = new List<PurchasableItem>();

		private List<PurchasableItem> newItems = new List<PurchasableItem>();
		
		public UnityIAPConfiguration ()
		{
			Initialize();
		}

		public UnityIAPConfiguration(javax.json.JsonObject json)
		{
            // Deserialize runs first and Initialize then sets the platform fields; Initialize does
            // not touch inventory, so the loaded items stay.
            Deserialize(json);
			Initialize();
		}

		public javax.json.JsonObject toJson()
		{
            javax.json.JsonObjectBuilder builder = JsonFactory.createObjectBuilder();
            builder.add(IOSSKU_KEY, iOSSKU);
            builder.add(GOOGLE_PUBLIC_KEY, GooglePlayPublicKey);

            javax.json.JsonArrayBuilder invBuilder = JsonFactory.createArrayBuilder();
            // Items are written in inventory order into one JSON array stored under the inventory
            // key.
            for (int i = 0; i < inventory.Count; ++i)
            {
                invBuilder.add(inventory[i].toJson());
            }

            builder.add(INVENTORY_KEY, invBuilder.build());
            return builder.build ();
		}
		
		private void Initialize ()
		{
			// Android takes whatever androidBillingPlatform holds, set to Google Play here; iPhone
			// maps to the Apple store, and every other runtime, the editor included, to
			// UnityEditor.
			androidBillingPlatform = BillingPlatform.GooglePlay;
			amazonSandboxEnabled = false;
			switch (Application.platform)
			{
            case RuntimePlatform.Android:
				currentPlatform = androidBillingPlatform;
                break;
            case RuntimePlatform.IPhonePlayer:
                currentPlatform = BillingPlatform.AppleAppStore;
                break;
            default:
                currentPlatform = BillingPlatform.UnityEditor;
                break;
			}
			// Starts the list of items added through AddItem afresh.
			newItems = new List<PurchasableItem>();
		}
        
		/// <summary>
		/// Adds a new item to the list.
		/// </summary>
		public PurchasableItem AddItem ()
		{
			PurchasableItem item = new PurchasableItem();
			// Rebuilds newItems if it is null before adding to it.
			if(newItems==null) {
				newItems = new List<PurchasableItem>();
			}
			newItems.Add(item);
			inventory.Add(item);
			return item;
		}
		
		/// <summary>
		/// Gets the item by identifier.
		/// </summary>
		/// <returns>The item by identifier.</returns>
		/// <param name="id">Identifier.</param>
		public PurchasableItem getItemById(string id)
		{
			PurchasableItem retval;
			// Linear search returning the first item with a matching Id, or null after logging a
			// warning.
			retval = inventory.Find(x => x.Id == id);
            if (null == retval)
            {
                Debug.LogWarningFormat("Unknown purchasable item:{0}. Check your Unibill inventory configuration.", id);           
            }
			return retval;
		}
        
        public void Deserialize(javax.json.JsonObject json)
        {
            iOSSKU = json.getString(IOSSKU_KEY);
            GooglePlayPublicKey = json.getString(GOOGLE_PUBLIC_KEY);

            javax.json.JsonArray jsonInv = json.getJsonArray(INVENTORY_KEY);

            // Items are appended, so loading into an inventory that already has entries keeps the
            // old ones too.
            for (int i = 0; i < jsonInv.size(); ++i)
            {
                inventory.Add( new PurchasableItem(jsonInv.getJsonObject(i)));
            }
        }

        public void Serialize()
        {
        }

		/// <summary>
		/// Gets all purchasable items.
		/// </summary>
		/// <value>All purchasable items.</value>
		public List<PurchasableItem> AllPurchasableItems
		{
			get
			{
				// The list is new but holds the same item objects, so edits to an item still show
				// in inventory.
				return new List<PurchasableItem>(inventory);
			}
		}
		
		/// <summary>
		/// Gets all non consumable purchasable items.
		/// </summary>
		/// <value>All non consumable purchasable items.</value>
		public List<PurchasableItem> AllNonConsumablePurchasableItems
		{
			get
			{
				// FindAll returns a new list, empty when nothing matches.
				return inventory.FindAll(x=>x.ProductType==ProductType.NonConsumable);
			}
		}
		
		/// <summary>
		/// Gets all consumable purchasable items.
		/// </summary>
		/// <value>All consumable purchasable items.</value>
		public List<PurchasableItem> AllConsumablePurchasableItems
		{
			get
			{
				return inventory.FindAll(x=>x.ProductType==ProductType.Consumable);
			}
		}
		
		/// <summary>
		/// Gets all subscription items.
		/// </summary>
		/// <value>All subscriptions.</value>
		public List<PurchasableItem> AllSubscriptions
		{
			get
			{
				return inventory.FindAll(x=>x.ProductType==ProductType.Subscription);
			}
		}
		
		/// <summary>
		/// Gets all non subscription items.
		/// </summary>
		/// <value>All non subscription purchasable items.</value>
		public List<PurchasableItem> AllNonSubscriptionPurchasableItems
		{
			get
			{
				// Covers every product type except Subscription, so consumables and
				// non-consumables both appear.
				return inventory.FindAll(x=>x.ProductType != ProductType.Subscription);
			}
		}
	}
}
