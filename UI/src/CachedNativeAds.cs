/*
 * Loads the native ads of one placement and hands them out in rotation. It is a custom yield
 * instruction: a coroutine that yields it waits until the ad list exists. Every path (the
 * placement loads, fails or is absent) ends in FinishLoading, which creates at least an empty
 * list, so the wait always ends.
 */
using UnityEngine;
using ads;
using System.Collections.Generic;
using UnityEngine.Events;

public class CachedNativeAds : CustomYieldInstruction
{
    private string placementName;
    private UnityAction onLoadAction;
	private List<NativeAd> nativeAds;
    private int nativeAdCount = 0;

    public CachedNativeAds(string name)
    {
        placementName = name;
    }

    public override bool keepWaiting {
        get {
            return !Initialized ();
        }
    }


    /// <summary>
    /// Handlers are attached before LoadPlacement so that a load or fail event raised during that
    /// call is caught. If the ads are already loaded or the placement is unknown, loading finishes
    /// at once.
    /// </summary>
    public void Load(UnityAction loadAction)
    {
        onLoadAction = loadAction;
        UnityAdManager.onAdDidLoad += onAdDidLoad;
        UnityAdManager.onAdDidFail += onAdDidFail;
        if (!Initialized () && UnityAdManager.HasPlacement (placementName)) {
            UnityAdManager.LoadPlacement (placementName);
        } else {
            FinishLoading ();
        }
    }

	/// <summary>
	/// Hands out ads round-robin: with three ads, successive calls return indices 0, 1, 2, 0. Call
	/// only after loading has finished, because the list is null before then.
	/// </summary>
	public NativeAd GetAd ()
	{
		if (nativeAds.Count > 0) {
			int i = nativeAdCount;
			nativeAdCount = (nativeAdCount + 1) % nativeAds.Count;
			return nativeAds [i];
		}
		return null;
	}

    public bool Initialized()
    {
		return nativeAds != null;
    }

    public bool HasAd ()
    {
        return Initialized () && nativeAdCount < nativeAds.Count;
    }

    /// <summary>
    /// Guarantees a non-null list, detaches both handlers and calls the callback once. The callback
    /// is then cleared so a later event cannot fire it again.
    /// </summary>
    private void FinishLoading()
    {
		if (nativeAds == null) {
			nativeAds = new List<NativeAd> ();
		}

        UnityAdManager.onAdDidLoad -= onAdDidLoad;
        UnityAdManager.onAdDidFail -= onAdDidFail;

        if (onLoadAction != null) {
            onLoadAction ();
            onLoadAction = null;
        }
    }

    private void onAdDidLoad (string placement, string network, string eventName)
    {
        // Events for other placements are ignored. If no placement object comes back, the list
        // stays null and FinishLoading replaces it with an empty one.
        if (placement.Equals (placementName)) {
			NativeAdPlacement p = UnityAdManager.GetNativeAdPlacement (placementName);
			if (p != null) {
				nativeAds = p.getAds ();
			}

            FinishLoading ();
        }
    }

    private void onAdDidFail (string placement, string network, string eventName)
    {
        if (placement.Equals (placementName)) {
            FinishLoading ();
        }
    }
}
