/*
 * Forwards ad lifecycle and purchase events to analytics. Handlers attach to the static ad events
 * and the purchase handler in Start and detach in OnDestroy, so a destroyed object is not left
 * subscribed. Dismissing the rate-the-app placement also bumps its counter, saves the data and
 * forces a mediation refresh.
 */
using System;
using UnityEngine;
using ads;
using UnityIAP;
using UnityEngine.Purchasing;
using Metrics;

public class AdSupport : MonoBehaviour
{
	void Start ()
	{
		UnityAdManager.onAdDidDismiss += onAdDidDismiss;
		UnityAdManager.onAdDidFail += OnAdDidFail;
		UnityAdManager.onAdDidShow += OnAdDidShow;
		UnityIAPHandler.Instance.OnPurchaseComplete += OnPurchaseComplete;

	}

	void OnDestroy ()
	{
		UnityAdManager.onAdDidDismiss -= onAdDidDismiss;
		UnityAdManager.onAdDidFail -= OnAdDidFail;
		UnityAdManager.onAdDidShow -= OnAdDidShow;
		UnityIAPHandler.Instance.OnPurchaseComplete -= OnPurchaseComplete;

	}

	void onAdDidDismiss (string placement, string network, string eventName)
	{
		if (placement.Equals (ColouringBookAdManager.RATE_APP_PLACEMENT)) {
			UnityCommon.Singleton.SingletonBehaviour<ColouringBookAdManager>.Instance.LocalAdData.registerShownRateGame ();
			UnityCommon.Singleton.SingletonBehaviour<ColouringBookAdManager>.Instance.SaveLocalAdData ();
			// Forced so the updated ratedApp count is sent at once instead of waiting for the
			// hourly expiry.
			AdDataRequester.requestMediationData (true);
		}
		MetricsManager.LogAdEvent (EventNames.AD_DISMISS, placement, network, eventName);
	}

	void OnAdDidShow (string placement, string network, string eventName)
	{
		// A network named "xyz" produces the event "_IMPRESSION_XYZ".
		SOLVEDEXTenjin.SendEvent ("_IMPRESSION_" + network.ToUpper ());
		MetricsManager.LogAdEvent (EventNames.AD_SHOW, placement, network, eventName);
	}

	void OnAdDidFail (string placement, string network, string eventName)
	{
		MetricsManager.LogAdEvent (EventNames.AD_FAIL, placement, network, eventName);
	}

	void OnPurchaseComplete (PurchaseEventArgs args)
	{
		// Tracks the product id with its localized price converted to double and divided by 100.
		SOLVEDEXTenjin.trackPurchase (args.purchasedProduct.definition.id, (double)args.purchasedProduct.metadata.localizedPrice / 100.0);
	}
}
