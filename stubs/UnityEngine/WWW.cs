// Stand-in of the engine's WWW and WWWForm: real HTTP through System.Net, run on a background thread so isDone turns true later.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		/// <summary>
		/// The fields URL-encoded (UTF-8) as a POST body: name=value&amp;name=value.
		/// </summary>
		public byte[] data
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> field in m_Fields)
				{
					if (sb.Length > 0)
					{
						sb.Append('&');
					}
					sb.Append(Escape(field.Key)).Append('=').Append(Escape(field.Value));
				}
				return Encoding.ASCII.GetBytes(sb.ToString());
			}
		}

		static string Escape(string s)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s))
			{
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~')
				{
					sb.Append(c);
				}
				else if (c == ' ')
				{
					sb.Append('+');
				}
				else
				{
					sb.Append('%').Append(((int)b).ToString("X2"));
				}
			}
			return sb.ToString();
		}
	}

	public sealed class WWW
	{
		readonly string m_Url;
		readonly byte[] m_PostData;
		volatile bool m_Done;
		byte[] m_Bytes = new byte[0];
		string m_Error;

		/// <summary>
		/// GET of url.
		/// </summary>
		public WWW(string url) : this(url, (byte[])null)
		{
		}

		/// <summary>
		/// POST of the form's fields to url.
		/// </summary>
		public WWW(string url, WWWForm form) : this(url, form.data)
		{
		}

		WWW(string url, byte[] postData)
		{
			m_Url = url;
			m_PostData = postData;
			Thread thread = new Thread(Run);
			thread.IsBackground = true;
			thread.Start();
		}

		public string url { get { return m_Url; } }

		public bool isDone { get { return m_Done; } }

		/// <summary>
		/// Null while running and after a success; the failure ("404 Not Found", or why there was no
		/// answer) otherwise. A failed request has no bytes.
		/// </summary>
		public string error { get { return m_Done ? m_Error : null; } }

		public byte[] bytes
		{
			get
			{
				CheckDone();
				return m_Bytes;
			}
		}

		public string text
		{
			get
			{
				CheckDone();
				return Encoding.UTF8.GetString(m_Bytes);
			}
		}

		void CheckDone()
		{
			if (!m_Done)
			{
				throw new InvalidOperationException("WWW is not ready downloading yet");
			}
		}

		void Run()
		{
			try
			{
				WebRequest request = WebRequest.Create(m_Url);
				if (m_PostData != null)
				{
					request.Method = "POST";
					request.ContentType = "application/x-www-form-urlencoded";
					request.ContentLength = m_PostData.Length;
					using (Stream body = request.GetRequestStream())
					{
						body.Write(m_PostData, 0, m_PostData.Length);
					}
				}
				using (WebResponse response = request.GetResponse())
				{
					m_Bytes = ReadAll(response);
				}
			}
			catch (WebException e)
			{
				HttpWebResponse response = e.Response as HttpWebResponse;
				m_Error = response != null ? (int)response.StatusCode + " " + response.StatusDescription : e.Message;
				if (response != null)
				{
					response.Close();
				}
			}
			catch (Exception e)
			{
				m_Error = e.Message;
			}
			finally
			{
				m_Done = true;
			}
		}

		static byte[] ReadAll(WebResponse response)
		{
			using (Stream stream = response.GetResponseStream())
			using (MemoryStream memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return memory.ToArray();
			}
		}
	}
}
