using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// Stand-in for Veldabex's wrapper over the ABCpdf HTML-to-PDF renderer, a commercial library that can't be had here.
	/// It renders no layout: <see cref="WriteHTML"/> takes the text of the HTML (tags dropped, entities decoded, block
	/// elements as line breaks) and <see cref="GetFileId"/> writes it as a valid one-page PDF (Helvetica, lines wrapped,
	/// what does not fit on the page is left out), stored as a file (BOFiles) whose id the training mails attach.
	/// </summary>
	public class AbcPdf
	{
		private const float FontSize = 10f;
		private const float Leading = 12f;
		private const float Margin = 40f;

		private readonly List<string> _lines = new List<string>();

		/// <summary>Whether a PDF writer is there: always (this one).</summary>
		public bool Available
		{
			get { return true; }
		}

		/// <summary>A landscape A4 page instead of a portrait one.</summary>
		public bool Landscape { get; set; }

		/// <summary>Adds the text of the HTML to the page.</summary>
		public void WriteHTML(string html)
		{
			string text = Regex.Replace(html ?? string.Empty, @"<(script|style)\b.*?</\1\s*>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			text = Regex.Replace(text, @"<\s*(br|/p|/div|/tr|/h\d|/li|/table)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<\s*/t[dh]\s*>", " ", RegexOptions.IgnoreCase);
			text = WebUtility.HtmlDecode(Regex.Replace(text, @"<[^>]*>", string.Empty));
			foreach (string line in text.Split('\n'))
			{
				string collapsed = Regex.Replace(line, @"\s+", " ").Trim();
				if (collapsed.Length > 0)
				{
					_lines.Add(collapsed);
				}
			}
		}

		/// <summary>The one-page PDF of the text written so far.</summary>
		public byte[] GetData()
		{
			float width = Landscape ? 842f : 595f;
			float height = Landscape ? 595f : 842f;
			int charsPerLine = (int)((width - 2 * Margin) / (FontSize * 0.5f));
			int maxLines = (int)((height - 2 * Margin) / Leading);

			var content = new StringBuilder();
			content.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "BT /F1 {0} Tf {1} TL {2} {3} Td\n", FontSize, Leading, Margin, height - Margin - FontSize);
			int count = 0;
			foreach (string line in Wrap(_lines, charsPerLine))
			{
				if (count++ == maxLines)
				{
					break;
				}
				content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
			}
			content.Append("ET\n");
			byte[] stream = Encoding.GetEncoding(1252).GetBytes(content.ToString());

			var objects = new List<byte[]>
			{
				Ascii("<< /Type /Catalog /Pages 2 0 R >>"),
				Ascii("<< /Type /Pages /Kids [3 0 R] /Count 1 >>"),
				Ascii(string.Format(System.Globalization.CultureInfo.InvariantCulture,
					"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>", width, height)),
				Ascii("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"),
				Concat(Ascii("<< /Length " + stream.Length + " >>\nstream\n"), stream, Ascii("endstream"))
			};

			using (var pdf = new MemoryStream())
			{
				Write(pdf, Ascii("%PDF-1.4\n"));
				var offsets = new List<long>();
				for (int i = 0; i < objects.Count; i++)
				{
					offsets.Add(pdf.Position);
					Write(pdf, Ascii((i + 1) + " 0 obj\n"));
					Write(pdf, objects[i]);
					Write(pdf, Ascii("\nendobj\n"));
				}
				long xref = pdf.Position;
				var table = new StringBuilder();
				table.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
				foreach (long offset in offsets)
				{
					table.Append(offset.ToString("D10")).Append(" 00000 n \n");
				}
				table.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
				Write(pdf, Ascii(table.ToString()));
				return pdf.ToArray();
			}
		}

		/// <summary>Stores the PDF as a file of the user's mandator and returns the file's id.</summary>
		public Guid GetFileId(AppUser appUser, string fileName)
		{
			return BOFiles.UploadNewFile(appUser.MandantId, fileName, fileName, string.Empty, "application/pdf",
				BOFiles.FileClasses.Temporary, GetData(), string.Empty, appUser.UserId);
		}

		private static IEnumerable<string> Wrap(IEnumerable<string> lines, int width)
		{
			foreach (string line in lines)
			{
				string rest = line;
				while (rest.Length > width)
				{
					int cut = rest.LastIndexOf(' ', width);
					if (cut <= 0)
					{
						cut = width;
					}
					yield return rest.Substring(0, cut);
					rest = rest.Substring(cut).TrimStart();
				}
				yield return rest;
			}
		}

		private static string Escape(string text)
		{
			return text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
		}

		private static byte[] Ascii(string text)
		{
			return Encoding.ASCII.GetBytes(text);
		}

		private static byte[] Concat(params byte[][] parts)
		{
			using (var stream = new MemoryStream())
			{
				foreach (byte[] part in parts)
				{
					Write(stream, part);
				}
				return stream.ToArray();
			}
		}

		private static void Write(Stream stream, byte[] bytes)
		{
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
