using UnityEngine;
using UnityEngine.EventSystems;

public class DragFixer : MonoBehaviour {

    public int dragTH;

    public int baseTH = 6;
    public int basePPI = 210;

    // Use this for initialization
    void Start()
    {
        //ue5 5 inch 1080p monitor has DPI of 440. Incresing th ebase PPI to 210 since
        //even if we're on 1080p, people will still have it held in their hands 
        dragTH = baseTH * (int)(Screen.dpi > 0 ? Screen.dpi : basePPI) / basePPI;

        EventSystem es = GetComponent<EventSystem>();

        if (es)
        {
            es.pixelDragThreshold = dragTH;
            SOLVEDEXDebug.Log("Drag Threshold: " + dragTH +" Screen DPI: " + Screen.dpi);
        }
    }
}
