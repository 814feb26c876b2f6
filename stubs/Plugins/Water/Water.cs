// Stand-in for Unity's Standard Assets water: keeps its settings; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.Water
{
	public class Water : MonoBehaviour
	{
		public enum WaterMode
		{
			Simple = 0,
			Reflective = 1,
			Refractive = 2
		}

		public WaterMode waterMode = WaterMode.Refractive;
		public int textureSize = 256;
	}
}
