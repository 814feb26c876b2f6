using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Simple helper class that makes working with byte-based files easier.
/// </summary>

public class ByteReader
{
	byte[] mBuffer;
	int mOffset = 0;

	/// <summary>
	/// Byte reader accepts a full byte array to read from.
	/// </summary>

	public ByteReader (byte[] bytes) { mBuffer = bytes; }

	/// <summary>
	/// Byte reader constructor accepts a Text Asset.
	/// </summary>

	public ByteReader (TextAsset asset) { mBuffer = asset.bytes; }

	/// <summary>
	/// Whether there is still data left to read.
	/// </summary>

	public bool canRead { get { return mBuffer != null && mOffset < mBuffer.Length; } }

	/// <summary>
	/// Read a single line from the byte buffer.
	/// </summary>

	static string ReadLine (byte[] buffer, int start, int count) { return System.Text.Encoding.UTF8.GetString(buffer, start, count); }

	/// <summary>
	/// Read a single line from the buffer, skipping empty lines.
	/// </summary>

	public string ReadLine () { return ReadLine(true); }

	/// <summary>
	/// Read a single line from the byte buffer.
	/// </summary>

	public string ReadLine (bool skipEmptyLines)
	{
		// A line ends at the first '\n' or '\r'. The terminator itself is dropped from the
		// returned text.
		int max = mBuffer.Length;

		// Skip empty characters
		if (skipEmptyLines)
		{
			while (mOffset < max && mBuffer[mOffset] < 32) ++mOffset;
		}

		// If the end is reached, return null
		int end = mOffset;
		if (end >= max)
		{
			mOffset = max;
			return null;
		}

		// Find the end of the line
		for (;;)
		{
			if (end < max)
			{
				int ch = mBuffer[end++];
				if (ch == '\n' || ch == '\r') break;
			}
			else
			{
				// At end of buffer, end is pushed one past max so that the "- 1" below still keeps
				// the last character.
				++end;
				break;
			}
		}

		string line = ReadLine (mBuffer, mOffset, end - mOffset - 1);
		mOffset = end;
		return line;
	}

	/// <summary>
	/// Read a single line of Key/Value pairs.
	/// </summary>

	public Dictionary<string, string> ReadDictionary ()
	{
		var dict = new Dictionary<string, string>();
		char[] separator = { '=' };

		while (canRead)
		{
			string line = ReadLine();
			if (line == null) break;
			if (line.StartsWith("//")) continue;

			// This splits only at the first '='. Lines with no '=' or with an empty side are
			// ignored, and for a repeated key the later value wins.
			string[] split = line.Split(separator, 2, System.StringSplitOptions.RemoveEmptyEntries);

			if (split.Length == 2)
			{
				string key = split[0].Trim();
				string val = split[1].Trim().Replace("\\n", "\n");
				dict[key] = val;
			}
		}
		return dict;
	}

	/// <summary>
	/// Return a list of comma-separated values from the index file.
	/// </summary>

	public BetterList<string> ReadCSV ()
	{
		// Parses one CSV record, which may span several lines when a quoted field contains a
		// newline. It returns null at end of file.
		BetterList<string> values = new BetterList<string>();
		string line = "";
		bool insideQuotes = false;
		int wordStart = 0;

		while (canRead)
		{
			if (insideQuotes)
			{
				// Inside quotes \n is preserved as-is
				string nextLine = ReadLine(false);

				if (nextLine == null)
				{
					// End of file
					return null;
				}
				nextLine = nextLine.Replace("\\n", "\n");
				line = line + "\n" + nextLine;
				// wordStart still marks the start of the open field, so scanning resumes from there.
			}
			else
			{
				// Outside quotes \n means end of the line
				line = ReadLine(true);

				if (line == null)
				{
					// End of file
					return null;
				}
				line = line.Replace("\\n", "\n");
				wordStart = 0;
			}

			int lineLength = line.Length;

			for (int i = wordStart; i < lineLength; ++i)
			{
				char ch = line[i];

				if (ch == ',')
				{
					if (insideQuotes == false)
					{
						values.Add(line.Substring(wordStart, i - wordStart));
						wordStart = i + 1;
					}
				}
				else if (ch == '"')
				{
					if (insideQuotes)
					{
						if (i + 1 >= lineLength)
						{
							values.Add(line.Substring(wordStart, i - wordStart).Replace("\"\"", "\""));
							return values;
						}
						else if (line[i + 1] != '"')
						{
							values.Add(line.Substring(wordStart, i - wordStart));
							insideQuotes = false;

							if (line[i + 1] == ',')
							{
								++i;
								wordStart = i + 1;
							}
						}
						else
						{
							// A doubled quote inside a quoted field is an escaped quote, so its
							// second character is skipped.
							++i;
						}
					}
					else
					{
						wordStart = i + 1;
						insideQuotes = true;
					}
				}
			}

			if (wordStart < line.Length)
			{
				// An unclosed quote at the end of the line makes the loop pull in the next line.
				if (insideQuotes) continue;
				values.Add(line.Substring(wordStart, line.Length - wordStart));
			}
			return values;
		}
		return null;
	}
}
