// Engine stand-in (UnityEngine replacement for running the game on .NET): screen size, resolutions and cursor flags.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString()
		{
			return string.Format("{0} x {1} @ {2}Hz", width, height, refreshRate);
		}
	}

	public static class Screen
	{
		/// <summary>
		/// The size starts at 1280 by 720 at 60 Hz and follows SetResolution at once, not any real
		/// display.
		/// </summary>
		private static int _width = 1280;
		private static int _height = 720;
		private static int _refreshRate = 60;

		public static int width { get { return _width; } }
		public static int height { get { return _height; } }
		public static bool fullScreen { get; set; }
		public static bool showCursor { get; set; } = true;
		public static bool lockCursor { get; set; }

		public static Resolution currentResolution
		{
			get { return new Resolution { width = _width, height = _height, refreshRate = _refreshRate }; }
		}

		// The modes a common display offers, smallest first as Unity lists them.
		public static Resolution[] resolutions
		{
			get
			{
				int[,] sizes = { { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1280, 800 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };
				Resolution[] list = new Resolution[sizes.GetLength(0)];
				for (int i = 0; i < list.Length; i++)
				{
					list[i] = new Resolution { width = sizes[i, 0], height = sizes[i, 1], refreshRate = 60 };
				}
				return list;
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
		{
			_width = width;
			_height = height;
			if (preferredRefreshRate > 0)
			{
				_refreshRate = preferredRefreshRate;
			}
			fullScreen = fullscreen;
		}
	}
}
