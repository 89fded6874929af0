/*
 * Extension helpers for removing and laying out scene objects. In play mode they detach an object
 * from its parent and then call the deferred Destroy. Outside play mode they call
 * DestroyImmediate, so the helpers also work from editor code.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Util
{
    public static class Utils
    {
        public static void Destroy(this GameObject go)
        {
            if (Application.isPlaying)
            {
                // Destroy only takes effect at the end of the frame, so detaching first is what
                // removes the object from its parent's children straight away.
                go.transform.SetParent(null);
                GameObject.Destroy(go);
            }
            else
            {
                GameObject.DestroyImmediate(go);
            }
        }
        
        public static void DestroyChildren(this Transform t)
        {
            // This loop ends only because DestroyChild detaches each child at once. Without that,
            // childCount would stay the same in play mode and index 0 would be the same child
            // every time.
            while (t.childCount != 0)
            {
                DestroyChild(t, 0);
            }
        }
        
        public static void DestroyChild(this Transform t, int idx)
        {
            Transform child = t.GetChild(idx);
            if(Application.isPlaying)
            {
                child.SetParent(null);
                GameObject.Destroy(child.gameObject);
            }
            else
            {
                GameObject.DestroyImmediate(child.gameObject);
            }
        }
        
        /// <summary>
        /// Null is ignored. The destruction is immediate only in the editor; in a built player it
        /// is the deferred Destroy.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                if (Application.isEditor)
                    GameObject.DestroyImmediate(obj);
                else
                    GameObject.Destroy(obj);
            }
        }
        
        public static void TintChildren(this CanvasGroup g, Color c)
        {
            Graphic[] graphics = g.GetComponentsInChildren<Graphic>();
            for(int i=0; i<graphics.Length; ++i)
            {
                // A duration of 0 applies the tint at once, and the last argument being false
                // means the colour's alpha is ignored. Only graphics on active objects are tinted,
                // including any on the group's own object.
                graphics[i].CrossFadeColor(c, 0, false, false);
            }
        }
        
        public static void StretchToFit(this RectTransform rect)
        {
            rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);
            rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, 0, 0);
            rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, 0);
            rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 0);
            // The edge calls leave zero insets and sizes, so full-stretch anchors make the rect
            // cover its parent exactly.
            rect.anchorMin = new Vector2(0, 0);
            rect.anchorMax = new Vector2(1, 1);

        }
    }
}
