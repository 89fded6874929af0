using AdvancedInspector;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UIFontProperties is in charge of altering the specified Text component's properties.
/// </summary>
[AdvancedInspector(ShowScript = false)]
[RequireComponent(typeof(Text))]
[ExecuteInEditMode]
public class UIFontProperties : MonoBehaviour
{
    [SerializeField]
    private FontProperties fontProperties_;

    [Inspect]
    public FontProperties fontProperties
    {
        get { return fontProperties_; }
        set { fontProperties_ = value; Apply(); }
    }

    // Use this for initialization
    void Start()
    {
        Apply();
    }

    [Inspect]
    public void Apply()
    {
        Text text = GetComponent<Text>();
        if (text != null && fontProperties != null)
            FontProperties.ApplyProperties(fontProperties, text);
    }
}
