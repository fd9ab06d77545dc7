// Engine stand-in (UnityEngine replacement for running the game on .NET): layer bit mask and layer names.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		// Unity's built-in layers, then the project layers the game asks for by name.
		private static readonly string[] Names =
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Pause", "GUI"
		};

		private int _mask;

		public int value
		{
			get { return _mask; }
			set { _mask = value; }
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask._mask;
		}

		public static implicit operator LayerMask(int mask)
		{
			LayerMask m = new LayerMask();
			m._mask = mask;
			return m;
		}

		public static int NameToLayer(string layerName)
		{
			if (!string.IsNullOrEmpty(layerName))
			{
				for (int i = 0; i < Names.Length; i++)
				{
					if (Names[i] == layerName)
					{
						return i;
					}
				}
			}
			return -1;
		}
	}
}
