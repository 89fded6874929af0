/*
 * Decodes a placement JSON holding a name and an ad_list array. Each array element is re-encoded
 * to JSON so NativeAd can parse it, and every ad gets the same main and icon image arrays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityCommon.Util;

public class NativeAdPlacement {
    
private string placementName = string.Empty;
private List<NativeAd> ads = new List<NativeAd>();
        
public NativeAdPlacement(string json, byte[] mainImgData, byte[] iconImgData)
{
    Hashtable hash = (Hashtable)MiniJSON.jsonDecode(json);
    placementName = (string)hash["placement_name"];
    ArrayList adList = (ArrayList)hash["ad_list"];
    Debug.Log("placement name = " + placementName);

    foreach ( object item in adList )
    {
        NativeAd ad = new NativeAd(MiniJSON.jsonEncode(item),mainImgData,iconImgData);
        ads.Add(ad);
    }
}

public List<NativeAd> getAds()
{
    return ads;
}

}
