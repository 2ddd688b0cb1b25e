// Stand-in for Unity's networking (plain, headless): a form body, url-encoded, or multipart when it holds a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		private readonly List<(string name, byte[] value, string fileName, string mimeType)> fields = new List<(string, byte[], string, string)>();
		private readonly string boundary = "----form-" + Guid.NewGuid().ToString("N");
		private bool containsFiles;

		/// <summary>
		/// Unlike Unity's WWWForm, which also has AddField overloads for an int and for a chosen
		/// Encoding, this stub takes only strings, so every text field is sent as UTF-8.
		/// </summary>
		public void AddField(string fieldName, string value)
		{
			fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? string.Empty), null, "text/plain; charset=\"utf-8\""));
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			containsFiles = true;
			fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
		}

		public Dictionary<string, string> headers => new Dictionary<string, string>
		{
			{ "Content-Type", containsFiles ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded" }
		};

		public byte[] data
		{
			get
			{
				using (var stream = new MemoryStream())
				{
					if (containsFiles)
						WriteMultipart(stream);
					else
						WriteUrlEncoded(stream);
					return stream.ToArray();
				}
			}
		}

		private void WriteUrlEncoded(MemoryStream stream)
		{
			var body = new StringBuilder();
			foreach (var field in fields)
			{
				if (body.Length > 0)
					body.Append('&');
				body.Append(WebUtility.UrlEncode(field.name)).Append('=').Append(WebUtility.UrlEncode(Encoding.UTF8.GetString(field.value)));
			}
			Write(stream, body.ToString());
		}

		private void WriteMultipart(MemoryStream stream)
		{
			foreach (var field in fields)
			{
				Write(stream, "--" + boundary + "\r\n");
				Write(stream, "Content-Type: " + field.mimeType + "\r\n");
				Write(stream, "Content-disposition: form-data; name=\"" + field.name + "\"");
				if (field.fileName != null)
					Write(stream, "; filename=\"" + field.fileName + "\"");
				Write(stream, "\r\n\r\n");
				stream.Write(field.value, 0, field.value.Length);
				Write(stream, "\r\n");
			}
			Write(stream, "--" + boundary + "--\r\n");
		}

		private static void Write(MemoryStream stream, string s)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
