/*
 * Static byte helpers for hashing, copying, random numbers and hex or character conversion, plus
 * ConstructOTP, which chains several of them. ConstructOTP takes an HMAC-SHA256 of the big-endian
 * counter under the full key and folds the key into one 32-bit value. ToByteArray writes that
 * value into a second 32-byte key, which is used to HMAC the first signature. The words of that
 * result are summed and written back into the first signature's buffer.
 */
using System;
using System.Security.Cryptography;
using System.Text;

public class CryptoUtil	{
	/// <summary>
	/// Start value and modulus of the key fold in ConstructOTP; the offset is taken off again after
	/// the loop.
	/// </summary>
	private static uint keySumOffset = 0xffffffff;
	private static uint keySumModulus = 0xfffffffd;

	public static byte[] HmacSHA256 (byte[] text, byte[] hmacKEY)	{
		if (hmacKEY == null)
			throw new Exception("HmacSHA256 - KEY MUST NOT BE NULL.");

		return (new HMACSHA256 (hmacKEY)).ComputeHash (text);		
	}

	public static byte[] Hash (byte[] text, String algorithm)	{
		if (text == null)
			throw new Exception("Hash - TEXT MUST NOT BE NULL.");

		if (algorithm.ToUpper().CompareTo("SHA256") == 0)	{
			return (new SHA256CryptoServiceProvider ()).ComputeHash (text);
		}
		else if (algorithm.ToUpper().CompareTo("SHA1") == 0)	{
			return (new SHA1CryptoServiceProvider ()).ComputeHash (text);
		}
		else	{
			throw new Exception("Hash - UNKNOWN ALGORITHM.");
		}
	}

	public static byte[] CopyToNewArray (byte[] src, int offset, int length)	{
		if (src == null)
			throw new Exception("CopyToNewArray - SRC MUST NOT BE NULL.");

		byte[] ret = new byte[length];

		System.Array.Copy (src, offset, ret, 0, length);

		return ret;
	}

	/// <summary>
	/// Returns the folded second HMAC value, keyed with the folded key over the full-key HMAC-SHA256
	/// signature of the counter, in a 32-byte array.
	/// </summary>
	public static byte[] ConstructOTP (byte[] K, UInt64 C)	{
		uint K_fc = 0;
		byte[] k = CopyToNewArray (K, 0, K.Length);
		byte[] c = new byte[8];
		byte[] signatureArr;
		byte[] kInitU = new byte[32];

		// Stores the counter big-endian, so C = 1 gives seven zero bytes followed by 01.
		for (int i=0; i<8; i++)
		{
			c[7-i] = (byte)(C & 0xff);
			C >>= 8;
		}

		HMACSHA256 hmac256 = new HMACSHA256 (k);
		signatureArr = hmac256.ComputeHash (c);

		int j = 0;
		long K_init = keySumOffset;

		// Reads the key as big-endian 32-bit words, so its length must be a multiple of 4 or
		// CopyToInt indexes past the end and throws.
		for (int i=0; i<k.Length; i+=4)		
		{
			j = CopyToInt (ref k, i);
			K_init = (K_init + j) % keySumModulus;
		}
		
		// After the modulo, K_init is below the modulus and so below the offset, so the first
		// branch runs only for an empty key (giving 0); otherwise K_init = 10 gives 10 -
		// 0xffffffff + 0xfffffffd = 8.
		j = K_init >= keySumOffset ? (int)(K_init - keySumOffset) : (int)(K_init - keySumOffset + keySumModulus);
		
		ToByteArray ((uint)j, ref kInitU);
		
		hmac256.Clear ();
		hmac256 = new HMACSHA256 (kInitU);
		byte[] temp = hmac256.ComputeHash (signatureArr);
		
		// Adds the eight big-endian words of the 32-byte HMAC; the uint sum wraps past 2^32 in the
		// default unchecked context.
		for (int i = 0; i < temp.Length; i += 4) {
			K_fc += (uint)CopyToInt (ref temp, i);
		}

		// The signature array is reused as the output buffer.
		return ToByteArray (K_fc, ref signatureArr);
	}

	/// <summary>
	/// Joins four bytes big-endian into an int; a first byte of 0x80 or more gives a negative
	/// value, so 80 00 00 00 gives int.MinValue.
	/// </summary>
	static int CopyToInt(ref byte[] arr, int offset) {
		int ret = arr [offset] & 0x000000ff;
		ret = (ret<<8) | (arr [offset+1] & 0x000000ff);
		ret = (ret<<8) | (arr [offset+2] & 0x000000ff);
		ret = (ret<<8) | (arr [offset+3] & 0x000000ff);

		return ret;
	}

	/// <summary>
	/// Zeroes the first 32 bytes, then writes srcInt with its low byte at index 28 and moves left,
	/// so 0x01020304 fills indices 25 to 28 and leaves 29 to 31 zero; returns the same array.
	/// </summary>
	static byte[] ToByteArray(uint srcInt, ref byte[] outArr) {
		if (outArr.Length < 32)
			throw new Exception("ToHexString() - size of given arr is less than 32, arrLength = "+outArr.Length+", srcInt = "+srcInt);

		for (int i=0; i<32; i++) {
			outArr[i] = 0;
		}

		int offset = 28;
		while (srcInt != 0) {
			outArr [offset] = (byte)(srcInt & 0xff);
			offset -= 1;
			srcInt = srcInt >> 8;
		}

		return outArr;
	}

	public static uint RandomNumber()
	{
		RNGCryptoServiceProvider provider=new RNGCryptoServiceProvider();
		
		byte[] randomBytes = new byte[4];
		
		provider.GetBytes(randomBytes);
		
		return BitConverter.ToUInt32(randomBytes,0);
	}


	static public string BYTE_TO_HEX_STRING(byte value)
	{
		string hexDigits="0123456789ABCDEF";
		return hexDigits.Substring(((value>>4)&0x0F),1)+hexDigits.Substring((value&0x0F),1);
	}

	/// <summary>
	/// Each byte becomes two uppercase digits plus a space, so {0x01, 0xAB} gives "01 AB " with a
	/// trailing space; null gives an empty string.
	/// </summary>
	static public string toHexString(byte[] arr)
	{
		string retString="";
		if (arr!=null)
			for (int i=0;i<arr.Length;i++)
			{
				retString+=BYTE_TO_HEX_STRING(arr[i])+" ";
			}
		
		return retString;
	}

	static public string toHexString(byte[] arr, int offset, int length)
	{
		string retString="";
		if (arr!=null)
			for (int i=offset;i< (offset+length);i++)
			{
				retString+=BYTE_TO_HEX_STRING(arr[i])+" ";
			}

		return retString;
	}

	static public string toString(byte[] arr, int offset, int length)
	{
		string retString = "";
		for (int i = offset; i < (offset+length); i++)
		{
			retString += Convert.ToChar(arr[i]);
		}

		return retString;
	}

	static public byte[] hexStringToByteArray(string s)
	{
		// A 65-character string skips its first character, then 32 bytes are read from the
		// following 64 digits.
		int offset = s.Length == 65 ? 1 : 0;
		byte[] b = new byte[32];

		for (int i = 0; i < 32; i++) {
			b [i] = (byte)((getByteAt(s, 2*i+offset) << 4) |
			               getByteAt (s, 2*i+offset + 1));
		}

		return b;
	}

	/// <summary>
	/// Here offset counts bytes, not characters, so offset 2 starts reading at character 4.
	/// </summary>
	static public byte[] hexStringToByte(string s, int offset, int len)	{
		byte[] b = new byte[len];

		for (int i=0; i<len; i++)
			b [i] = (byte)((getByteAt (s, 2 * (i + offset)) << 4) |
			                getByteAt (s, 2*(i+offset)+1));

		return b;
	}

	static private int getByteAt(string str, int i) {
		return Convert.ToInt32 (str[i].ToString(), 16);
	}
}
