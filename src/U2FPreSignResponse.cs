/// <summary>
/// Response subtype carrying five settable strings: username, version, keyHandle, challenge and
/// appId.
/// </summary>
public class U2FPreSignResponse : Response{
	public string username {
		get;
		set;
	}

	public string version {
		get;
		set;
	}

	public string keyHandle {
		get;
		set;
	}

	public string challenge {
		get;
		set;
	}

	public string appId {
		get;
		set;
	}
}
