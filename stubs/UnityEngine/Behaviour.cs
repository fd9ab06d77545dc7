// Engine stand-in (UnityEngine replacement for running the game on .NET): components that can be enabled and disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled != value)
				{
					m_Enabled = value;
					if (this is MonoBehaviour mb)
					{
						mb.Refresh();
					}
				}
			}
		}
	}
}
