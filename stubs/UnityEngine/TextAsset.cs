// Stand-in of the engine's TextAsset: the bytes of a Resources file and their text.
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		public TextAsset(byte[] bytes)
		{
			m_Bytes = bytes ?? new byte[0];
		}

		public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }

		/// <summary>
		/// UTF-8 unless a byte order mark says otherwise; the mark is not part of the text.
		/// </summary>
		public string text
		{
			get
			{
				using (StreamReader reader = new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true))
				{
					return reader.ReadToEnd();
				}
			}
		}
	}
}
