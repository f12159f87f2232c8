using System.Text;

/// <summary>
/// The RC4 stream cipher. Encrypting and decrypting are the same operation: the key stream is
/// XORed over the data. The keys are the literals the callers pass.
/// </summary>
public class RC4
{
	public static byte[] Encrypt(byte[] key, byte[] data)
	{
		byte[] s = new byte[256];
		for(int i=0;i<256;i++)
		{
			s[i] = (byte)i;
		}
		
		// key scheduling
		int j = 0;
		for(int i=0;i<256;i++)
		{
			j = (j + s[i] + key[i % key.Length]) & 255;
			byte t = s[i];
			s[i] = s[j];
			s[j] = t;
		}
		
		// key stream
		byte[] result = new byte[data.Length];
		int a = 0;
		int b = 0;
		for(int n=0;n<data.Length;n++)
		{
			a = (a + 1) & 255;
			b = (b + s[a]) & 255;
			byte t = s[a];
			s[a] = s[b];
			s[b] = t;
			result[n] = (byte)(data[n] ^ s[(s[a] + s[b]) & 255]);
		}
		return result;
	}
	
	public static byte[] Decrypt(byte[] key, byte[] data)
	{
		return Encrypt(key, data);
	}
	
	/// <summary>
	/// Enciphers the UTF-8 bytes of data with the UTF-8 bytes of key.
	/// </summary>
	public static byte[] Cipher(string key, string data)
	{
		return Encrypt(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(data));
	}
	
	public static string GetHexFromBytes(byte[] data)
	{
		StringBuilder sb = new StringBuilder(data.Length * 2);
		foreach(byte b in data)
		{
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}
}
