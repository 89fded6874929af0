/*
 * Holds the image and text slots that one sponsored ad layout fills.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdsContent : MonoBehaviour
{
    public RawImage mainImage;
    public RawImage iconImage;
    public Text title;
    public Text description;
    public Text callToActionText;
}
