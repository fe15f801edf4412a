// Stand-in for UnityEngine.Animation (legacy): remembers which clip it was told to play.
using System;

namespace UnityEngine
{
	public class Animation : Behaviour
	{
		[NonSerialized] string m_Playing;

		public bool isPlaying { get { return m_Playing != null; } }
		public bool IsPlaying(string name) { return m_Playing == name; }
		public void CrossFade(string animation) { m_Playing = animation; }
	}
}
