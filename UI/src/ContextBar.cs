/*
 * Shows a bar holding one prefab button per ContextInfo entry. Clicking any button runs that
 * entry's action and then hides the bar, and Cancel hides it without running anything.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Util;

public class ContextBar : MonoBehaviour
{
    public GameObject contextBarButtonPrefab;
    public RectTransform contentRect;

    public class ContextInfo
    {
        public string name;
        public ContextBarButton.ButtonType buttonType;
        public Action action;
    }

    public void ShowContext(ContextInfo[] buttons)
    {
        // Old buttons are removed first, so each call replaces the previous set rather than
        // appending to it.
        Utils.DestroyChildren(contentRect.transform);

        for(int i = 0; i < buttons.Length; ++i)
        {
            var buttonInstance = GameObject.Instantiate(contextBarButtonPrefab);
            buttonInstance.transform.SetParent(contentRect.transform, false);
            ContextBarButton button = buttonInstance.GetComponent<ContextBarButton>();
            button.Init(buttons[i]);
            button.OnClick += buttonInstance_OnClick;
            // The LayoutElement copies the prefab's own height, so a parent layout group keeps
            // each button at that height.
            var le = buttonInstance.AddComponent<LayoutElement>();
            le.preferredHeight = buttonInstance.GetComponent<RectTransform>().sizeDelta.y;
        }
        gameObject.SetActive(true);
    }

    private void buttonInstance_OnClick(ContextBarButton button)
    {
        if (button.action != null)
        {
            button.action();
        }
        gameObject.SetActive(false);

    }

    public void Cancel()
    {
        gameObject.SetActive(false);
    }
}
