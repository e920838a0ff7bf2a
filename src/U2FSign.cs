/// <summary>
/// Request subtype carrying two settable strings, keyHandle and signatureData, with an empty
/// constructor.
/// </summary>
public class U2FSign : Request {	
	public string keyHandle {
		get;
		set;
	}

	public string signatureData {
		get;
		set;
	}

	public U2FSign ()
	{
	}
}
