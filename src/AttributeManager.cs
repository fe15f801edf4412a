/*
 * Ticks every registered AttributeSystem in rolling batches rather than all of them every frame.
 * The batch start carries over from frame to frame and wraps back to the start of the list. Null
 * entries, such as destroyed systems, are removed from the list as they are reached.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using jalbevik.creatures.entity;

public class AttributeManager : MonoBehaviour 
{
	public List<AttributeSystem> activeSystems;

	public int groupSize;
	public int firstIndex, lastIndex;

	void Awake()
	{
		jalbevik.creatures.App.AttributeManager = this;
		firstIndex = 0;
		
		activeSystems.Capacity = 10000;
	}
	
    public void AddSystem(AttributeSystem newSystem)
	{
		activeSystems.Add(newSystem);
		newSystem.lastTick = Time.time;
	}
	
	void Update()
	{
		CalculateGroupSize();
		UpdateCurGroup();
		firstIndex = lastIndex;
	}

	//Find how many systems we will update this update
	void CalculateGroupSize()
	{
		// Batch size grows with frame time so the whole list is covered about once per second: 600
		// systems at 0.0167 seconds per frame gives 10 per frame, or 60 frames per pass.
		groupSize = Mathf.FloorToInt(activeSystems.Count * Time.deltaTime);
		if(groupSize < 1  && activeSystems.Count > 0)
			groupSize = 1;
		if(groupSize > activeSystems.Count)
			groupSize = activeSystems.Count;
	}
	
	void UpdateCurGroup()
	{
		// When the window runs past the end of the list, the tail is ticked first and the rest
		// continues from index 0: a window of 95 to 105 in a list of 100 ticks 95 to 99, then 0 to
		// 4.
		lastIndex = firstIndex + groupSize;
		if(lastIndex > activeSystems.Count)
		{
			for(int i = firstIndex; i < activeSystems.Count; i++)
			{
				if(activeSystems[i] != null)
				{
				    activeSystems[i].DoTick();
				}
				else
				{
					activeSystems.RemoveAt(i);
					i--;
				}
			}
			
			lastIndex -= activeSystems.Count;
			firstIndex = 0;
		}
		
		if(lastIndex > activeSystems.Count)
			lastIndex = activeSystems.Count;
		
		for(int i = firstIndex; i < lastIndex; i++)
		{
			if(activeSystems[i] != null)
			{
				activeSystems[i].DoTick();
			}
			else
			{
				activeSystems.RemoveAt(i);
				lastIndex--;
				i--;
			}
		}
		
		if(lastIndex == activeSystems.Count)
			lastIndex = 0;
	}
}
