/// <summary>
/// Request subtype with one settable username property and an empty constructor.
/// </summary>
public class U2FPreEnroll : Request {
	public string username {
		get;
		set;
	}	

	public U2FPreEnroll ()
	{
	}
}
