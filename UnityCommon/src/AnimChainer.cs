/*
 * Plays the anims list on this object's AnimRenderer2D one entry after another. It moves to the
 * next entry each time the current one finishes and wraps back to the first after the last.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DLC;
using UnityCommon.Anim2D;
using AdvancedInspector;

public class AnimChainer : MonoBehaviour
{

	private int currentIndex = 0;
	private AnimRenderer2D animrenderer;
	
	public List<AnimData2D> anims = new List<AnimData2D>();
	
	void Start()
	{
		animrenderer = GetComponent<AnimRenderer2D>();
		currentIndex = 0;
		
		if (anims.Count > 0)
		{
			if (anims[currentIndex])
			{
				animrenderer.SetAnimData(anims[currentIndex], -999999f, null, null);
			}
		}
	}
	
	void Update()
	{
		if (anims.Count > 0)
		{
			// This is set every frame so the current animation reports done instead of looping by
			// itself.
			animrenderer.AnimController.ForceIgnoreLoop = true;
			if (animrenderer.AnimController.IsAnimationDone)
			{
				currentIndex++;
				
				// With three anims, the index goes 0, 1, 2 and then back to 0.
				if (currentIndex >= anims.Count)
					currentIndex = 0;
				
				if (anims[currentIndex])
				{
					animrenderer.SetAnimData(anims[currentIndex], -999999f, null, null);
				}
			}
		}
	}
}
