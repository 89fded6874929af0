/*
 * Describes one in-app purchase product as a ScriptableObject and converts it to and from a JSON
 * object. The parameterless constructor gives a random Id and placeholder text and creates
 * per-platform bundle and local-id maps for every BillingPlatform value; the JSON constructor
 * reads id, name, amount, image, price and product type. LocalId returns the platform-specific id
 * for the stored platform, falling back to Id. Two items are equal when their Ids match.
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
	public class PurchasableItem : ScriptableObject, IEquatable<PurchasableItem> {
		protected static javax.json.JsonBuilderFactory JsonFactory = new javax.json.JsonBuilderFactory();
		protected const string ID_KEY = "id";
		protected const string NAME_KEY = "name";
		protected const string AMOUNT_KEY = "amount";
		protected const string IMAGE_KEY = "image";
		protected const string LOCAL_PRICE_KEY = "localPrice";
		protected const string PRODUCT_TYPE = "ProductType";
		[HideInInspector]
		public bool AvailableToPurchase;
		[Inspect]
		[ReadOnly]
		public string Id;
		[Inspect]
		[ReadOnly]
		public ProductType ProductType;
		[Inspect]
		[ReadOnly]
		public string name;

		[Inspect]
		[ReadOnly]
		public string description;
		[Inspect]
		[ReadOnly]
		public int amount;
		[Inspect]
		[ReadOnly]
		public string inv_image;
		[HideInInspector]
		public string localizedPriceString;
		[HideInInspector]
		public string localizedTitle;
		[HideInInspector]
		public string localizedDescription;
		[HideInInspector]
		public string isoCurrencySymbol;

		[Inspect]
		[ReadOnly]
		public float priceInLocalCurrency;
		
		/// <summary>
		/// Allows per-platform bundle ID's to be serialized.
		/// </summary>
		[HideInInspector]
		public Dictionary<BillingPlatform, Dictionary<string, object>> platformBundles;
		
		/// <summary>
		/// The platform.
		/// </summary>
		private BillingPlatform platform;
		
		public PurchasableItem ()
		{
			// Random.Next yields a non-negative int, so the default Id is a decimal string of
			// digits only.
			Id = new System.Random().Next().ToString();
			name = "Name me";
			description = "Describe me";
			ProductType = ProductType.Consumable;
			platformBundles = new Dictionary<BillingPlatform, Dictionary<string, object>>();
			LocalIds = new Dictionary<BillingPlatform, string>();
			// Every enum value gets an empty bundle map and an empty local id, so LocalId falls
			// back to Id until one is assigned.
			foreach(BillingPlatform billingPlatform in Enum.GetValues(typeof(BillingPlatform))) {
				platformBundles[billingPlatform] = new Dictionary<string, object>();
				LocalIds[billingPlatform] = string.Empty;
			}
		}
		
		public PurchasableItem (string id, Dictionary<string, object> hash, BillingPlatform platform)
		{
			Id = id;
			this.platform = platform;
			Deserialize(hash);
		}
        
        public PurchasableItem(javax.json.JsonObject json)
        {
            Id = json.getString(ID_KEY);
            name = json.getString(NAME_KEY);
            amount = json.getInt(AMOUNT_KEY);
            inv_image = json.getString(IMAGE_KEY);
            // Price is stored in JSON as an integer count of thousandths: 4990 becomes 4.99.
            priceInLocalCurrency = json.getInt(LOCAL_PRICE_KEY) / 1000.0f;
            // ProductType is stored as its underlying integer, matching the cast in toJson.
            ProductType = (ProductType)json.getInt(PRODUCT_TYPE);
        }
		
		/// <summary>
		/// Gets the local identifier for the current platform.
		/// </summary>
		/// <value>The local identifier.</value>
		[HideInInspector]
		public string LocalId
		{
			get
			{
				// The indexer needs an entry for platform, which the parameterless constructor
				// adds for every value; a null or empty entry selects the shared Id.
				if(string.IsNullOrEmpty(LocalIds[platform]))
				{
					return Id;
				}
				return LocalIds[platform];
				
			}
		}
		
		/// <summary>
		/// Gets or sets the latest receipt for this item.
		/// </summary>
		/// <value>The receipt.</value>
		[HideInInspector]
		public string receipt {get; internal set;}
		
		/// <summary>
		/// Gets or sets the local identifiers for each supported platform.
		/// </summary>
		/// <value>The local identifiers.</value>
		[HideInInspector]
		public Dictionary<BillingPlatform, string> LocalIds {get; private set;}

		public javax.json.JsonObject toJson()
		{
            javax.json.JsonObjectBuilder builder = JsonFactory.createObjectBuilder();
            builder.add(ID_KEY, Id);
            builder.add(NAME_KEY, name);
            builder.add(AMOUNT_KEY, amount);
            builder.add(IMAGE_KEY, inv_image);
            // Multiplies by 1000 and truncates with the int cast, inverting the constructor's
            // division by 1000.0f.
            builder.add(LOCAL_PRICE_KEY, (int)(priceInLocalCurrency*1000.0f));
            builder.add(PRODUCT_TYPE, (int)ProductType);
            return builder.build();
		}

		private void Deserialize (Dictionary<string, object> hash)
		{
		}
        
        public PurchasableItem Serialize()
        {
			return null;
        }

		public bool Equals(PurchasableItem item) {
			// A null argument compares unequal instead of throwing; ReferenceEquals is used so no
			// overloaded operator is involved.
			return !ReferenceEquals(item, null) && item.Id == Id;
		}
	}
}
