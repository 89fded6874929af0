/*
 * Holds one native ad decoded from a JSON object along with its raw main and icon image bytes.
 * Clicks and impressions are reported through UnityAdManager, which identifies the ad to the
 * native side only by id and placementName.
 */
using UnityEngine;

using System.Collections;
using UnityCommon.Util;
using System;

public class NativeAd {

public byte[] mainImageData;
public byte[] iconImageData;

public int id = -1;
public string mainImagePath = string.Empty;
public string iconImagePath = string.Empty;
public string title = string.Empty;
public string description = string.Empty;
public string action = string.Empty;
public string placementName = string.Empty;
    
public NativeAd(string json, byte[] mainImgData, byte[] iconImgData)
{
    Hashtable hash = (Hashtable)MiniJSON.jsonDecode(json);
    Debug.Log("Creating Native Ad with json = " + hash.toJson());
    // A key missing from the JSON makes the Hashtable return null, which replaces the empty-string
    // default.
    mainImagePath = (string)hash["main_path"];
    iconImagePath = (string)hash["icon_path"];
    id = Convert.ToInt32(hash["id"]);
    title = (string)hash["title"];
    description = (string)hash["description"];
    action = (string)hash["action"];
    placementName = (string)hash["placement"];

    mainImageData = mainImgData;
    iconImageData = iconImgData;
}

public void reportClick()
{
    ads.UnityAdManager.SendClick(this);
}

public void reportImpression()
{
    ads.UnityAdManager.SendImpression(this);
}

}
