/*
 * Plays an AnimData2D over time: AnimController works out, from the time the animation started, which
 * frame shows and whether it is done; AnimRenderer2D shows that frame's sprite each frame and calls
 * back when the animation finishes or wraps.
 */
using UnityEngine;
using System;

namespace UnityCommon.Anim2D
{
	public class AnimController
	{
		float startTime;

		public AnimData2D Data { get; private set; }
		// Plays a looping animation once, so that it reports done at its end.
		public bool ForceIgnoreLoop { get; set; }

		public void Play(AnimData2D data, float startTime)
		{
			Data = data;
			this.startTime = startTime;
		}

		bool Loops
		{
			get { return Data != null && Data.loop && !ForceIgnoreLoop; }
		}

		// Frames passed since the start, not wrapped.
		int Elapsed
		{
			get { return Data == null ? 0 : Mathf.FloorToInt((Time.time - startTime) * Data.frameRate + 0.0001f); }
		}

		public bool IsAnimationDone
		{
			get { return Data == null || (!Loops && Elapsed >= Data.frames.Length); }
		}

		public int Loop
		{
			get { return Data == null || Data.frames.Length == 0 ? 0 : Elapsed / Data.frames.Length; }
		}

		public int CurrentFrame
		{
			get
			{
				if (Data == null || Data.frames.Length == 0)
					return -1;
				return Loops ? Elapsed % Data.frames.Length : Mathf.Min(Elapsed, Data.frames.Length - 1);
			}
		}
	}

	public class AnimRenderer2D : MonoBehaviour
	{
		AnimController controller = new AnimController();
		Action onDone, onLoop;
		int shownLoop;
		bool doneSent;

		public AnimController AnimController
		{
			get { return controller; }
		}

		// The sprite of the frame on show.
		public Sprite sprite { get; private set; }

		// A negative startTime starts the animation now; otherwise it started at that Time.time.
		public void SetAnimData(AnimData2D data, float startTime, Action onDone, Action onLoop)
		{
			controller.Play(data, startTime < 0f ? Time.time : startTime);
			this.onDone = onDone;
			this.onLoop = onLoop;
			shownLoop = 0;
			doneSent = false;
			Show();
		}

		void Update()
		{
			Show();
		}

		void Show()
		{
			int frame = controller.CurrentFrame;
			sprite = frame >= 0 ? controller.Data.frames[frame] : null;
			if (controller.Loop > shownLoop && !controller.IsAnimationDone)
			{
				shownLoop = controller.Loop;
				if (onLoop != null) onLoop();
			}
			if (controller.IsAnimationDone && !doneSent)
			{
				doneSent = true;
				if (onDone != null) onDone();
			}
		}
	}
}
