/*
 * Wraps a PurchasableItem in read-write properties that pass straight through to the wrapped item,
 * so every change lands on it. amount is exposed as a string, formatted with ToString and parsed
 * back with int.Parse.
 */
using UnityEngine.Purchasing;

namespace UnityIAP {
	public class WritablePurchasable {
		private PurchasableItem item;
		public WritablePurchasable (PurchasableItem item) {
			this.item = item;
		}

		public string Id{
	        get{return item.Id;}
	        set{item.Id=value;}
	    }
	    public string name{
	        get{return item.name;}
	        set{item.name=value;}
	    }

	    public string description{
	        get{return item.description;}
	        set{item.description=value;}
	    }
		
		public ProductType ProductType{
	        get{return item.ProductType;}
	        set{item.ProductType=value;}
	    }
		
	    public string amount{
	        get{return item.amount.ToString();}
	        // int.Parse throws FormatException on text such as "12a" and OverflowException past
	        // int range, leaving the item's amount unchanged.
	        set{item.amount=int.Parse(value);}
	    }
	    public string inv_image{
	        get{return item.inv_image;}
	        set{item.inv_image=value;}
	    }

		public float priceInLocalCurrency{
	        get{return item.priceInLocalCurrency;}
	        set{item.priceInLocalCurrency=value;}
	    }

		public PurchasableItem Item{
	        get{return item;}
	    }
	}
}
