/// <summary>
/// Response subtype carrying three settable strings: version, challenge and appId.
/// </summary>
public class U2FPreEnrollResponse : Response{
	public string version {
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

	public U2FPreEnrollResponse() {
		
	}
}
