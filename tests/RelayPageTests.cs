using Newtonsoft.Json.Linq;
using Xunit;

[Collection ("site")]
public class RelayPageTests
{
	readonly SiteHost host;

	public RelayPageTests (SiteHost host)
	{
		this.host = host;
	}

	[Theory]
	[InlineData ("Listener")]
	[InlineData ("Logger")]
	public void PagePassesTheRequestOnToTheAuthServerPageOfItsName (string page)
	{
		var (status, body) = host.Send ("POST", "/on/QuataRex/" + page + ".aspx?id=7", "{\"event\":\"ping\"}");
		var reply = JObject.Parse (body);
		Assert.Equal (200, status);
		Assert.Equal ("/AuthServer/" + page + ".aspx", (string)reply ["path"]);
		Assert.Equal ("POST", (string)reply ["method"]);
		Assert.Equal ("{\"event\":\"ping\"}", (string)reply ["body"]);
		Assert.Equal ("?id=7", (string)reply ["query"]);
	}

	[Fact]
	public void MessageReceiverPassesOnOnlyWhileAllowIvrIsOn ()
	{
		var (status, body) = host.Send ("POST", "/on/QuataRex/MessageReceiver.aspx", "digits=1", "application/x-www-form-urlencoded");
		Assert.Equal (200, status);
		Assert.Equal ("/AuthServer/MessageReceiver.aspx", (string)JObject.Parse (body) ["path"]);

		(status, body) = host.Send ("POST", "/off/QuataRex/MessageReceiver.aspx", "digits=1", "application/x-www-form-urlencoded");
		// Unlike the on site, the off site does not set Access.AllowIvr to true, and the page
		// refuses with 403 and 9666 instead of relaying.
		Assert.Equal (403, status);
		Assert.Equal (9666, (int)JObject.Parse (body) ["errorCode"]);
	}

	[Fact]
	public void SiteWithoutCompanyAccountAnswers9999NamingIt ()
	{
		var reply = JObject.Parse (host.Send ("POST", "/noaccount/QuataRex/Listener.aspx", "{}").Body);
		Assert.Equal (9999, (int)reply ["errorCode"]);
		Assert.Contains ("Server.CompanyAccount missing", (string)reply ["errorMessage"]);
	}
}
