public partial class U2FEnrollResponse : Response {
	public U2FEnrollResponse () : base () {}

	/// <summary>
	/// Passes status, error message and details unchanged to the Response base constructor.
	/// </summary>
	public U2FEnrollResponse(int status, string errorMessage, string errorDetails) : base(status, errorMessage, errorDetails){}
}
