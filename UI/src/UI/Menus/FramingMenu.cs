/*
 * Shows a saved drawing inside a chosen frame over a chosen background texture, and writes the
 * composed picture out as a JPG file. Rendering happens in a DrawingRenderer that Awake
 * instantiates as its own object. Init(UserDrawing) loads the drawing and starts the renderer,
 * while the parameterless Init subscribes to the framing nav bar's frame and texture events. Each
 * change loads the new asset, tracks it, releases the old one and sets DrawingDirty, so
 * CaptureImage re-renders only after something changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityCommon;
using DLC;
using metrics;
using System.IO;

namespace UI.Menus {
    public class FramingMenu : MenuScript {
		public RawImage image;
		public GameObject drawingRendererPrefab;
		DrawingRenderer drawingRenderer;
		public Texture2D outputTex;
		/// <summary>
		/// Set on Init and after every frame or texture swap; only CaptureImage clears it, after
		/// the file is written.
		/// </summary>
		public bool DrawingDirty { get; private set; }

		DrawingFrame currentFrame;
		DrawingTexture currentTexture;
		public UserDrawing userDrawing { get; private set; }
		/// <summary>
		/// Both counters are reset by Init(UserDrawing) and reported by Publish in the share-start
		/// metrics event.
		/// </summary>
		int frameChanges;
		int textureChanges;

		void Awake() {
			// The renderer is not parented to this menu, so OnDestroy has to destroy it
			// explicitly.
			drawingRenderer = GameObject.Instantiate(drawingRendererPrefab).GetComponent<DrawingRenderer>();
		}

		public override void Init()
{
	base.Init();
	SOLVEDEXDebug.Log("Initialize Framing Menu");
	UIManager.Instance.hud.framingNavBar.FrameChanged += framingNavBar_FrameChanged;
	UIManager.Instance.hud.framingNavBar.TextureChanged += framingNavBar_TextureChanged;
	// Called after both subscriptions, so any event it raises already reaches the handlers here.
	UIManager.Instance.hud.framingNavBar.SendDrawingState();
	metrics.UnityMetricsManager.LogEvent(Metrics.EventNames.INIT_FRAMING_MENU);
	DrawingDirty = true;
}

public void Init(UserDrawing drawing)
{

	userDrawing = drawing;
	frameChanges = 0;
	textureChanges = 0;
	StartCoroutine(InitCo(drawing));
}

		/// <summary>
		///     // Creates a high resolution image of the final picture.
		/// </summary>
		/// 
		[AdvancedInspector.Inspect]
		public void Publish()
		{
			// Render into a Texture2D with the size of the original Texture

			if (outputTex != null)
			{
				// Frees the previous capture before Capture's result is assigned to outputTex.
				Destroy(outputTex);
			}

			outputTex = drawingRenderer.Capture();

			//fire metrics
			string eventName = Metrics.EventNames.FRAMING_SHARE_START;
			// Reads currentFrame and currentTexture, so a frame and texture must have come through
			// the nav bar handlers before Publish runs.
			Dictionary<string, string> attributes = new Dictionary<string, string>()
			{
				{"page_id", userDrawing.pageId.ToString()},
				{"frame_id", currentFrame.id.ToString()},
				{"texture_id", currentTexture.id.ToString()},
				{"texture_changes", textureChanges.ToString()},
				{"frame_changes", frameChanges.ToString()}
			};
			metrics.UnityMetricsManager.LogEvent(eventName, attributes);
		}

		private void framingNavBar_TextureChanged(DrawingTexture newTex)
		{
			currentTexture = newTex;
			textureChanges++;
			StartCoroutine(SetBackgroundTexture(newTex));
		}

		private void framingNavBar_FrameChanged(DrawingFrame newFrame)
		{
			currentFrame = newFrame;
			frameChanges++;
			StartCoroutine(SetFrame(newFrame));
		}

		/// <summary>
		/// The image must be loaded before the renderer's Init reads the drawing, and the RawImage
		/// gets the render texture only once that Init has finished.
		/// </summary>
		IEnumerator InitCo(UserDrawing drawing)
		{
			if (drawing.savePath != null)
				yield return StartCoroutine(drawing.LoadImageAsync());
			yield return StartCoroutine(drawingRenderer.Init(drawing));
			image.texture = drawingRenderer.renderTexture;
		}

		public IEnumerator SetBackgroundTexture(DrawingTexture tex)
		{
			// The old texture is kept so it can be released after the replacement is in place and
			// tracked.
			Texture lastTex = drawingRenderer.image.material.GetTexture("_Texture2");

			// An empty guid means no background texture, so the material slot is cleared instead.
			if(!String.IsNullOrEmpty(tex.textureRef.guid))
			{
				//make sure the texture's loaded
				var textureRequest = GlobalLookupManager.Instance.LoadObjectAsync<Texture>(tex.textureRef);
				bool waiting = true;
				// The callback only flips the flag, and the loop below yields one frame at a time
				// until it does.
				textureRequest.ManagedWait((DLC.ObjectRef<Texture> objref, Texture o) => { waiting = false; });
				while(waiting)
					yield return null;
				drawingRenderer.image.material.SetTexture("_Texture2", textureRequest.ResultObject);
				ResourceHelper.Instance.TrackResource(textureRequest.ResultObject);
			}
			else
			{
				drawingRenderer.image.material.SetTexture("_Texture2", null);
			}
			// The old texture is released in both branches, after the new one is set.
			ResourceHelper.Instance.ReleaseResource(lastTex);

			DrawingDirty = true;
		}

		public IEnumerator SetFrame(DrawingFrame frame)
		{
			// The previous sprite is kept and released after the swap, in the same way as the
			// background texture.
			Sprite lastSprite = drawingRenderer.frame.sprite;
			if (!String.IsNullOrEmpty(frame.frameRef.guid))
			{

				var spriteRequest = GlobalLookupManager.Instance.LoadObjectAsync<Sprite>(frame.frameRef);
				bool waiting = true;
				spriteRequest.ManagedWait((ObjectRef<Sprite> objref, Sprite o) => { waiting = false; });
				while (waiting)
					yield return null;

				drawingRenderer.frame.sprite = spriteRequest.ResultObject;
				drawingRenderer.frame.gameObject.SetActive(true);
				ResourceHelper.Instance.TrackResource(spriteRequest.ResultObject);
			}
			else
			{
				// An empty guid hides the frame object instead of assigning a sprite.
				drawingRenderer.frame.gameObject.SetActive(false);
			}
			ResourceHelper.Instance.ReleaseResource(lastSprite);

			DrawingDirty = true;
		}

		public override void Close()
		{
			UIManager.Instance.hud.framingNavBar.FrameChanged -= framingNavBar_FrameChanged;
			UIManager.Instance.hud.framingNavBar.TextureChanged -= framingNavBar_TextureChanged;
		}

		void OnDestroy()
		{
			if(drawingRenderer != null)
			{
				ResourceHelper.Instance.ReleaseResource(drawingRenderer.frame.sprite);
				ResourceHelper.Instance.ReleaseResource(drawingRenderer.image.material.GetTexture("_Texture2"));
				Destroy(drawingRenderer.gameObject);
			}
			if(outputTex != null)
                Destroy(outputTex);

			userDrawing.UnloadImage();


			//delete our temp texture files
			var info = new DirectoryInfo(Application.persistentDataPath);
			// Deletes every file in persistentDataPath whose name starts with "msmcolor_",
			// whatever its extension.
			var fileInfo = info.GetFiles("msmcolor_*.*");
			foreach (FileInfo file in fileInfo)
			{
				file.Delete();
			}
		}

		// Capture the image to the screenshot file
		public void CaptureImage ()
		{
			//start capturing image if there have been any changes in the menu           
			if (DrawingDirty) {
				// Publish refreshes outputTex, which is then encoded as a JPG at quality 100 and
				// written over any existing file at the nav bar's screenshot path.
				Publish ();
				var tempfile = File.Create (UIManager.Instance.hud.framingNavBar.screenshotPath);
				var bytes = outputTex.EncodeToJPG (100);
				var writer = new BinaryWriter (tempfile);
				writer.Write (bytes);
				tempfile.Close ();
				// Cleared after the write, so later calls with no changes skip both the render and
				// the file write.
				DrawingDirty = false;
			}
		}
	}
}
