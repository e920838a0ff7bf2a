/*
 * Runs the library once on the command-line text and key: a TripleDES round trip with the key's
 * first 24 bytes and a fixed IV, a SHA256 digest of the text, a one-time value from the whole key
 * with counter 1, and two U2F objects written as JSON.
 */
using System;
using System.Text;
using Newtonsoft.Json;

/// <summary>
/// Example of the library: Example.exe TEXT KEY, where KEY is 64 hex digits (or 65 characters, the
/// first one skipped).
/// </summary>
class Program
{
	static void Main (string[] args)
	{
		byte[] text = Encoding.UTF8.GetBytes (args [0]);
		byte[] key = CryptoUtil.hexStringToByteArray (args [1]);
		// Three-key TripleDES takes 24 bytes, so only the first 24 of the 32 bytes that 64 hex
		// digits give are used here.
		byte[] tripleDesKey = CryptoUtil.CopyToNewArray (key, 0, 24);
		byte[] iv = { 1, 2, 3, 4, 5, 6, 7, 8 };

		Crypto crypto = new Crypto ();
		byte[] encrypted = crypto.Encrypt (text, tripleDesKey, iv);
		Console.WriteLine ("TripleDES encrypted: " + CryptoUtil.toHexString (encrypted));
		Console.WriteLine ("TripleDES decrypted: " + Encoding.UTF8.GetString (crypto.Decrypt (encrypted, tripleDesKey, iv)));
		Console.WriteLine ("SHA256: " + CryptoUtil.toHexString (CryptoUtil.Hash (text, "SHA256")));

		OTPSecretKey secretKey = new OTPSecretKey ();
		secretKey.K = key;
		secretKey.c = 1;
		Console.WriteLine ("OTP (c = 1): " + CryptoUtil.toHexString (CryptoUtil.ConstructOTP (secretKey.K, (ulong)secretKey.c)));

		U2FPreEnroll preEnroll = new U2FPreEnroll ();
		preEnroll.username = "alice";
		Console.WriteLine ("U2FPreEnroll: " + JsonConvert.SerializeObject (preEnroll));
		Console.WriteLine ("U2FEnrollResponse: " + JsonConvert.SerializeObject (new U2FEnrollResponse (0, "", "")));
	}
}
