public partial class U2FSignResponse : Response {
	public U2FSignResponse () : base () {}

	/// <summary>
	/// Passes status, error message and details unchanged to the Response base constructor.
	/// </summary>
	public U2FSignResponse (int status, string errorMessage, string errorDetails) : base(status, errorMessage, errorDetails){}
}
