// Engine stand-in (UnityEngine replacement for running the game on .NET): particle systems (settings are kept; no particles exist).
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public Color startColor { get; set; } = Color.white;
		public float startSize { get; set; } = 1f;
		public bool enableEmission { get; set; } = true;

		// No particles are ever alive, so there is nothing to remove.
		public void Clear()
		{
		}
	}
}
