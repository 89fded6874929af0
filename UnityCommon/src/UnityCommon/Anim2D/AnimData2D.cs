/*
 * A 2D flip-book animation asset: its sprites in order, shown at frameRate frames a second, looping
 * or not.
 */
using UnityEngine;

namespace UnityCommon.Anim2D
{
	public class AnimData2D : ScriptableObject
	{
		public Sprite[] frames = new Sprite[0];
		public float frameRate = 12f;
		public bool loop = true;

		public float Duration
		{
			get { return frameRate > 0f ? frames.Length / frameRate : 0f; }
		}
	}
}
