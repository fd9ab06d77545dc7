using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

namespace Ralritor
{
	/// <summary>
	/// Helper class -- pass it an array of bytes and use ReadLine to read complete lines.
	/// </summary>

	public class ByteReader
	{
		byte[] mBuffer;
		int mOffset = 0;

		/// <summary>
		/// Whether this reader was set up with a proper buffer to read from.
		/// </summary>

		public bool canRead { get { return (mBuffer != null && mOffset < mBuffer.Length); } }

		/// <summary>
		/// Initialize the byte buffer reader.
		/// </summary>

		public ByteReader (byte[] bytes) { mBuffer = bytes; }

		/// <summary>
		/// Convenience constructor -- initialize the byte buffer reader from file contents.
		/// </summary>

		public ByteReader (TextAsset asset) { mBuffer = asset.bytes; }

		static string ReadLine (byte[] buffer, int start, int count)
		{
			return Encoding.UTF8.GetString(buffer, start, count);
		}

		/// <summary>
		/// Read a single line from the byte buffer.
		/// </summary>

		public string ReadLine ()
		{
			// Skips any leading control bytes (below 32), which swallows blank lines and the
			// second byte of CRLF endings.
			int max = mBuffer.Length;
			while (mOffset < max && mBuffer[mOffset] < 32) ++mOffset;
			int end = mOffset;
			
			// Only reached with a non-control byte, so an empty line is never returned; null means
			// the buffer is exhausted.
			if (end < max)
			{
				for (; end < max; ++end)
				{
					int ch = mBuffer[end];
					if (ch == '\n' || ch == '\r') break;
				}

				string line = ReadLine(mBuffer, mOffset, end - mOffset);
				// Steps past the terminating newline; when the line ends at the buffer end this
				// moves one past max, which canRead treats as finished.
				mOffset = end + 1;
				return line;
			}
			mOffset = max;
			return null;
		}

		/// <summary>
		/// Assume that the entire file is a list of "key = value" pairs.
		/// </summary>
		public Dictionary<string, string> ReadDictionary ()
		{
			var dict = new Dictionary<string, string>();
			char[] separator = new char[] { '=' };
			
			while (canRead)
			{
				string line = ReadLine();
				if (line == null) break;
				
				// Ignore comments
				if (line.StartsWith("//")) continue;
				
				// Split the line based on '=' and add it to the dictionary
				var split = line.Split(separator, 2, StringSplitOptions.RemoveEmptyEntries);
				if (split.Length == 2)
				{
					string key = split[0].Trim();
					// Turns the two-character escape \n into a real line break. Later duplicate
					// keys overwrite earlier ones.
					string val = split[1].Trim().Replace("\\n", "\n");
					dict[key] = val;
				}
			}
			return dict;
		}
	}
}
