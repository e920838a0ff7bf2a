/// <summary>
/// Base of the U2F requests; it adds no members.
/// </summary>
public class Request {
}
