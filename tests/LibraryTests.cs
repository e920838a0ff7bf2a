/*
 * Unit tests of Crypto and CryptoUtil: the TripleDES round trip and its whole-block output, hashes
 * and HMAC-SHA256 against known test values, that ConstructOTP depends on both counter and full
 * key, and the formats and offsets of the hex helpers.
 */
using System;
using System.Text;
using Xunit;

public class CryptoTests
{
	[Fact]
	public void DecryptGivesBackTheTextAndCiphertextFillsWholeBlocks ()
	{
		var key = Encoding.ASCII.GetBytes ("0123456789abcdefghijklmn");
		var iv = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
		var text = Encoding.ASCII.GetBytes ("hello world");
		var encrypted = new Crypto ().Encrypt (text, key, iv);
		// 11 bytes of text pad up to two 8-byte blocks, 16 bytes.
		Assert.Equal (16, encrypted.Length);
		Assert.Equal (text, new Crypto ().Decrypt (encrypted, key, iv));
	}
}

public class CryptoUtilHashTests
{
	static string Hex (byte[] bytes)
	{
		return BitConverter.ToString (bytes).Replace ("-", "").ToLower ();
	}

	[Fact]
	public void HashGivesThePublishedValuesForAnyCaseOfTheName ()
	{
		var abc = Encoding.ASCII.GetBytes ("abc");
		Assert.Equal ("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Hex (CryptoUtil.Hash (abc, "sha256")));
		Assert.Equal ("a9993e364706816aba3e25717850c26c9cd0d89d", Hex (CryptoUtil.Hash (abc, "SHA1")));
		// Assert.Throws matches the exact type, so Hash and HmacSHA256 must throw Exception
		// itself, not a subclass, for a name like MD5 and for a null key.
		Assert.Throws<Exception> (() => CryptoUtil.Hash (abc, "MD5"));
	}

	[Fact]
	public void HmacSHA256GivesTheRfc4231ValueAndRefusesANullKey ()
	{
		var data = Encoding.ASCII.GetBytes ("what do ya want for nothing?");
		Assert.Equal ("5bdcc146bf60754e6a042426089575c75a003f089d2739839dec58b964ec3843",
			Hex (CryptoUtil.HmacSHA256 (data, Encoding.ASCII.GetBytes ("Jefe"))));
		Assert.Throws<Exception> (() => CryptoUtil.HmacSHA256 (data, null));
	}
}

public class ConstructOTPTests
{
	[Fact]
	public void SameKeyAndCounterGiveTheSameValueAndAnotherCounterAnother ()
	{
		var key = CryptoUtil.hexStringToByteArray ("000102030405060708090a0b0c0d0e0f101112131415161718191a1b1c1d1e1f");
		var first = CryptoUtil.ConstructOTP (key, 1);
		Assert.Equal (32, first.Length);
		Assert.Equal (first, CryptoUtil.ConstructOTP (key, 1));
		Assert.NotEqual (first, CryptoUtil.ConstructOTP (key, 2));
		// Same words in another order: the folded key is the same, the full key is not.
		var reordered = CryptoUtil.hexStringToByteArray ("040506070001020308090a0b0c0d0e0f101112131415161718191a1b1c1d1e1f");
		// The reordered key swaps the first two 4-byte words, 00010203 and 04050607, so only the
		// order of the words differs.
		Assert.NotEqual (first, CryptoUtil.ConstructOTP (reordered, 1));
	}
}

public class HexTests
{
	/// <summary>
	/// Ends in an uppercase F, so parsing must take either case; bytes [31] is 0x1F.
	/// </summary>
	const string Digits = "000102030405060708090a0b0c0d0e0f101112131415161718191a1b1c1d1e1F";

	[Fact]
	public void ToHexStringWritesTwoUppercaseDigitsAndASpacePerByte ()
	{
		Assert.Equal ("0A FF ", CryptoUtil.toHexString (new byte[] { 0x0A, 0xFF }));
	}

	[Fact]
	public void HexStringToByteArraySkipsTheFirstOfSixtyFiveCharacters ()
	{
		var bytes = CryptoUtil.hexStringToByteArray (Digits);
		Assert.Equal (0x01, bytes [1]);
		Assert.Equal (0x1F, bytes [31]);
		// Prefixing one character makes 65 characters, the first of which is skipped, so both
		// strings give the same 32 bytes.
		Assert.Equal (bytes, CryptoUtil.hexStringToByteArray ("x" + Digits));
	}

	[Fact]
	public void HexStringToByteReadsFromTheOffsetAndRefusesNonHex ()
	{
		// The offset counts bytes, not characters: offset 1 skips the pair 00, and length 2 reads
		// AB and 12.
		Assert.Equal (new byte[] { 0xAB, 0x12 }, CryptoUtil.hexStringToByte ("00AB12", 1, 2));
		Assert.Throws<FormatException> (() => CryptoUtil.hexStringToByte ("0G", 0, 1));
	}
}
