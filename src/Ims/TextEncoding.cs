using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Veldabex.Ims
{
	/// <summary>
	/// Finds the character encoding of an XML file: from its byte order mark, else from the encoding
	/// named in its XML declaration, else UTF-8 (the XML default).
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public static class TextEncoding
	{
		private static readonly Regex DeclarationEncoding = new Regex("^\\s*<\\?xml[^>]*?\\sencoding\\s*=\\s*[\"']([A-Za-z0-9._:-]+)[\"']", RegexOptions.Compiled);

		public static Encoding GetEncoding(string path)
		{
			byte[] head = new byte[1024];
			int count;
			using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				count = stream.Read(head, 0, head.Length);
			}
			return GetEncoding(head, count);
		}

		private static Encoding GetEncoding(byte[] head, int count)
		{
			if (count >= 4 && head[0] == 0xFF && head[1] == 0xFE && head[2] == 0 && head[3] == 0)
				return new UTF32Encoding(false, true);
			if (count >= 4 && head[0] == 0 && head[1] == 0 && head[2] == 0xFE && head[3] == 0xFF)
				return new UTF32Encoding(true, true);
			if (count >= 3 && head[0] == 0xEF && head[1] == 0xBB && head[2] == 0xBF)
				return new UTF8Encoding(true);
			if (count >= 2 && head[0] == 0xFF && head[1] == 0xFE)
				return Encoding.Unicode;
			if (count >= 2 && head[0] == 0xFE && head[1] == 0xFF)
				return Encoding.BigEndianUnicode;
			// UTF-16 without byte order mark: "<" followed or preceded by a zero byte
			if (count >= 2 && head[0] == (byte)'<' && head[1] == 0)
				return Encoding.Unicode;
			if (count >= 2 && head[0] == 0 && head[1] == (byte)'<')
				return Encoding.BigEndianUnicode;

			// an 8 bit encoding: the declaration is ASCII
			Match match = DeclarationEncoding.Match(Encoding.ASCII.GetString(head, 0, Math.Max(count, 0)));
			if (match.Success)
			{
				try
				{
					return Encoding.GetEncoding(match.Groups[1].Value);
				}
				catch (ArgumentException)
				{
					// unknown encoding name: fall back to the XML default
				}
			}
			return new UTF8Encoding(false);
		}
	}
}
