/*
 * The stores a product can be sold through; UnityIAPConfiguration picks the current one by the
 * running platform, and PurchasableItem keeps an id per store.
 */
namespace UnityIAP
{
	public enum BillingPlatform
	{
		UnityEditor,
		GooglePlay,
		AmazonAppStore,
		AppleAppStore,
		MacAppStore,
		WindowsStore
	}
}
