/*
 * Holds a secret key record in public fields; the three auto-properties keep their own storage, so
 * SecretKeyId never reflects secretKeyId.
 */
using System;

public class OTPSecretKey
{
	public string secretKeyId;
	public DateTime issued;
	public DateTime expiration;
	public long rawC;
	public long c;
	public byte[] K;
	public string username;
	public bool isSynced;
	public bool isDisabled;

	public OTPSecretKey() {
	}

	public string SecretKeyId {
		get;
		set;
	}

	public DateTime Issued {
		get;
		set;
	}

	public DateTime Expiration {
		get;
		set;
	}
}
