/*
 * A single context bar button. Init shows the localized name, picks the label color by ButtonType
 * and keeps the action; Click passes the button itself through OnClick so the owning bar can run
 * that action.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Util;
using UnityCommon;
using UnityCommon.Singleton;
using AdvancedInspector;

public class ContextBarButton : MonoBehaviour
{
    public enum ButtonType
    {
        DEFAULT = 0,
        DANGER = 1,
    }
    
    public delegate void OnClickDelegate(ContextBarButton button);
    public event OnClickDelegate OnClick;

    [Collection(typeof(ButtonType))]
    public Color[] buttonColors;

    [NonSerialized]
    [HideInInspector]
    public Action action;

    public Text label;

    public void Init(ContextBar.ContextInfo info)
    {
        label.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(info.name);
        // buttonColors is indexed by the enum value, so it needs one entry per ButtonType: index 0
        // for DEFAULT and index 1 for DANGER.
        label.color = buttonColors[(int)info.buttonType];
        action = info.action;
    }

    public void Click()
    {
        if(OnClick!=null)
            OnClick(this);
    }
}
