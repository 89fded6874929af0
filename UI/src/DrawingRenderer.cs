/*
 * Renders a user drawing over its page outline offscreen so the result can be copied into a
 * texture. Init is a coroutine: it shows the drawing's texture, waits for the page image to load
 * as the outline, then builds an orthographic camera that draws into a 1024x1024 render texture
 * through a camera-space canvas, and moves this object under that canvas. Capture reads that
 * render texture back, so it depends on Init having finished. OnDestroy destroys the camera
 * object, the render texture and the material copy, and releases the tracked outline texture.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DLC;

public class DrawingRenderer : MonoBehaviour
{
	public RawImage image;
	public RawImage outlineImage;
	public Image frame;
	public RenderTexture renderTexture;
	
	private GameObject cameraHolder;

	private void Awake()
	{
		// Gives this image its own copy of the material, so changes to it stay off the shared
		// asset; OnDestroy destroys this copy.
		image.material = Instantiate(image.material);
	}

	public IEnumerator Init (UserDrawing userDrawing)
	{
		image.texture = userDrawing.texture;

        GlobalLookupManager.ObjLoadRequest<Texture> spriteRequest = GlobalLookupManager.Instance.LoadObjectAsync(AllData.page(userDrawing.pageId).imageRef);

        // Wait for load
        bool waiting = true;
        spriteRequest.ManagedWait ((ObjectRef<Texture> objref, Texture o) =>
                              {
                                  waiting = false;
                              });
        // Yields one frame at a time until the load callback clears the flag.
        while (waiting)
        {
            yield return null;
        }

        outlineImage.texture = spriteRequest.ResultObject;
		// Matched by ReleaseResource in OnDestroy.
		ResourceHelper.Instance.TrackResource(outlineImage.texture);

		renderTexture = new RenderTexture(1024, 1024, 0);
		renderTexture.filterMode = FilterMode.Point;

		cameraHolder = new GameObject("Capture Camera");
		
		Camera captureCamera = cameraHolder.AddComponent<Camera>();
		captureCamera.orthographic = true;
		captureCamera.targetTexture = renderTexture;

		GameObject canvasHolder = new GameObject("Canvas");
		canvasHolder.transform.SetParent(cameraHolder.transform, false);

		Canvas canvas = canvasHolder.AddComponent<Canvas>();
		canvas.renderMode = RenderMode.ScreenSpaceCamera;
		canvas.worldCamera = captureCamera;

		// Parenting with worldPositionStays false, then resetting scale and position, puts the
		// drawing at the canvas origin in front of the capture camera.
		transform.SetParent(canvas.transform, false);
		transform.localScale = Vector3.one;
		transform.localPosition = Vector3.zero;
	}

	public Texture2D Capture()
	{
		Texture2D texture = new Texture2D(1024, 1024);
		// ReadPixels copies from the active render texture, so setting it here makes the read take
		// the capture camera's output.
		RenderTexture.active = renderTexture;
			
		texture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
		// Apply uploads the read pixels so the returned texture can be drawn.
		texture.Apply();

		texture.name = "user_drawing (capture)";

		return texture;
	}

	private void OnDestroy()
	{
		if(cameraHolder != null)
		{
			Destroy(cameraHolder);
		}
		if(renderTexture != null)
		{
			Destroy(renderTexture);
		}
		Destroy(image.material);
		ResourceHelper.Instance.ReleaseResource(outlineImage.texture);
	}
}
