// Steam client stand-in (Steamworks replacement for running the game on .NET): Steam IDs.
namespace Steamworks
{
	/// <summary>
	/// Wraps a 64-bit number; equality, hashing and text all come from it alone.
	/// </summary>
	public struct CSteamID
	{
		public static readonly CSteamID Nil = new CSteamID();

		public ulong m_SteamID;

		public CSteamID(ulong id)
		{
			m_SteamID = id;
		}

		public static bool operator ==(CSteamID a, CSteamID b)
		{
			return a.m_SteamID == b.m_SteamID;
		}

		public static bool operator !=(CSteamID a, CSteamID b)
		{
			return a.m_SteamID != b.m_SteamID;
		}

		public override bool Equals(object other)
		{
			return other is CSteamID && ((CSteamID)other).m_SteamID == m_SteamID;
		}

		public override int GetHashCode()
		{
			return m_SteamID.GetHashCode();
		}

		public override string ToString()
		{
			return m_SteamID.ToString();
		}
	}
}
