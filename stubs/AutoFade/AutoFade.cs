// Stand-in for the AutoFade screen-fade script: a hidden object keeps the fade colour and its alpha over time
// (opaque at 1, clear at 0); nothing is drawn.
using UnityEngine;

public class AutoFade : MonoBehaviour
{
	static AutoFade instance;
	public Color color = Color.black;
	public float alpha;
	float outTime, inTime, time, startAlpha;

	public static float Alpha { get { return instance == null ? 0f : instance.alpha; } }

	static AutoFade Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("AutoFade");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<AutoFade>();
			}
			return instance;
		}
	}

	// from the colour to clear
	public static void FadeIn(float fadeInTime, Color color)
	{
		Instance.Begin(0f, fadeInTime, color, 1f);
	}

	// to the colour, then back to clear
	public static void FadeInOut(float fadeOutTime, float fadeInTime, Color color)
	{
		Instance.Begin(fadeOutTime, fadeInTime, color, instance.alpha);
	}

	void Begin(float o, float i, Color c, float from)
	{
		color = c; outTime = o; inTime = i; time = 0f; startAlpha = from;
		alpha = o > 0f ? from : 1f;
	}

	void Update()
	{
		if (time >= outTime + inTime) { alpha = 0f; return; }
		time += Time.deltaTime;
		if (time < outTime)
			alpha = Mathf.Lerp(startAlpha, 1f, time / outTime);
		else
			alpha = inTime > 0f ? Mathf.Clamp01(1f - (time - outTime) / inTime) : 0f;
	}
}
