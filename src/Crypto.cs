/*
 * Encrypts and decrypts whole byte arrays with Triple DES through one provider held by the
 * instance. Each call first overwrites that provider's key and IV, so the provider always holds
 * the settings of the latest call.
 */
using System.Security.Cryptography;

public class Crypto
{	
	private TripleDESCryptoServiceProvider myProvider = null;

	public Crypto()
	{
		myProvider = new TripleDESCryptoServiceProvider();
	}
	
	public byte[] Encrypt (byte[] clearBytes, byte[] keyBytes, byte[] ivBytes)
	{		
		myProvider.IV = ivBytes;
		myProvider.Key = keyBytes;

		ICryptoTransform transform = myProvider.CreateEncryptor ();
		return transform.TransformFinalBlock (clearBytes, 0, clearBytes.Length);
	}
	
	public byte[] Decrypt (byte[] encryptBytes, byte[] keyBytes, byte[] ivBytes)
	{		
		myProvider.Key = keyBytes;				
		myProvider.IV = ivBytes;
		
		ICryptoTransform transform = myProvider.CreateDecryptor ();
		return transform.TransformFinalBlock (encryptBytes, 0, encryptBytes.Length);
	}
}
