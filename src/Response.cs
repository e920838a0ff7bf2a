/// <summary>
/// Base of the U2F replies: the status and error fields they share.
/// </summary>
public class Response {
	public int status {
		get;
		set;
	}

	public string errorMessage {
		get;
		set;
	}

	public string errorDetails {
		get;
		set;
	}

	public Response () {
	}

	public Response (int status, string errorMessage, string errorDetails)
	{
		this.status = status;
		this.errorMessage = errorMessage;
		this.errorDetails = errorDetails;
	}
}
