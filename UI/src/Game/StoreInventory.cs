/*
 * Keeps the list of purchased store product ids as a lazily created singleton. The constructor
 * subscribes to the IAP handler, so each completed purchase is added and saved at once.
 * LoadPurchases replaces the list with the saved JSON array, and the query methods only check
 * membership, so LoadPurchases should run before them for earlier purchases to count.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityIAP;
using UnityEngine.Purchasing;
using UnityCommon;
using javax.json;
namespace Game
{
    public class StoreInventory
    {
        public const string BUY_ALL_STORE_ID = "com.rentalia.msmcolor.buyall";

        const string PLAYER_PACK_NAME = "playerState";
        const string PLAYER_FOLDER_NAME = "player";
        const string SAVE_FILE_NAME = "inventory.sav";

        /// <summary>
        /// One JSON factory is shared by every save.
        /// </summary>
        protected static JsonBuilderFactory JsonFactory = new JsonBuilderFactory();

        public StoreInventory()
        {
            SOLVEDEXDebug.Log("******************Initialize Store Inventory");
            // Subscribes once per instance; through Instance, only one instance is built.
            UnityIAPHandler.Instance.OnPurchaseComplete += OnPurchaseComplete;
        }

        /// <summary>
        /// Product ids in the order they were added, with no duplicates added by AddPurchase.
        /// </summary>
        List<string> purchaseData = new List<string>();
        public string[] purchasedItems
        {
            get
            {
                // Returns a copy, so callers cannot change the stored list.
                return purchaseData.ToArray();
            }
        }

        private static StoreInventory Instance_ = null;
        public static StoreInventory Instance
        {
            get
            {
                if (Instance_ == null)
                {
                    Instance_ = new StoreInventory();
                }
                return Instance_;
            }
        }

        public void OnPurchaseComplete(PurchaseEventArgs args)
        {
            SOLVEDEXDebug.Log("***************Purhcase Successful");
            AddPurchase(args.purchasedProduct.definition.id);
        }

        public void AddPurchase(string storeItemId)
        {
            // A repeated id is ignored and triggers no save.
            if (purchaseData.Contains(storeItemId))
                return;

            purchaseData.Add(storeItemId);

            // Each new id rewrites the whole save file.
            SavePurhases();
        }

        public bool ItemPurchased(string storeItemId)
        {
            return purchaseData.Contains(storeItemId);
        }

        public bool HasBuyAll()
        {
            return purchaseData.Contains(BUY_ALL_STORE_ID);
        }

        public bool HasMadePurchase()
        {
            return purchaseData.Count > 0;
        }

        public void LoadPurchases()
        {
            // Clearing first means a missing file (null string) leaves the list empty instead of
            // holding old entries.
            purchaseData.Clear();
            string jsonString = VFS.LoadStringFromFile(PLAYER_PACK_NAME, PLAYER_FOLDER_NAME, SAVE_FILE_NAME);
            if (jsonString == null)
                return;

            JsonReader reader = JsonReader.createReader(jsonString);

            JsonArray items = reader.readArray();
		
            for(int i = 0; i < items.size(); ++i)
            {
                // Expects an array of objects, each with a "ProductId" string field, matching what
                // SavePurhases writes.
                purchaseData.Add(items.getJsonObject(i).getString("ProductId"));
            }
        }
        public void SavePurhases()
        {
            JsonArrayBuilder arrayBuilder = JsonFactory.createArrayBuilder();

            for (int i = 0; i < purchaseData.Count; ++i)
            {
                JsonObjectBuilder objectBuilder = JsonFactory.createObjectBuilder();
                objectBuilder.add("ProductId", purchaseData[i]);
                arrayBuilder.add(objectBuilder.build());
            }

            // Written as, for example, [{"ProductId":"a"},{"ProductId":"b"}] to the same pack,
            // folder and file that LoadPurchases reads.
            VFS.SaveStringToFile(PLAYER_PACK_NAME, PLAYER_FOLDER_NAME, SAVE_FILE_NAME, arrayBuilder.build().toString());
        }

    }
}
