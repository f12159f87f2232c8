using System.Text;

/// <summary>
/// Hex string of the MD5 digest (lower case), of a string's UTF-8 bytes or of raw bytes.
/// </summary>
public class MD5
{
	public static string Hash(string s)
	{
		return Hash(Encoding.UTF8.GetBytes(s));
	}
	
	public static string Hash(byte[] data)
	{
		byte[] digest;
		using(System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
		{
			digest = md5.ComputeHash(data);
		}
		return RC4.GetHexFromBytes(digest);
	}
}
