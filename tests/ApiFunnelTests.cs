/*
 * Posts JSON to MobileApiConnector.aspx on the hosted sites and checks the funnel's replies:
 * validate_user hands out a session token that later requests must carry, a type whose access
 * switch is not on is refused with 403, bad or failing requests get their own error codes, and the
 * trace log keeps the request but not the secrets.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection ("site")]
public class ApiFunnelTests
{
	readonly SiteHost host;

	public ApiFunnelTests (SiteHost host)
	{
		this.host = host;
	}

	/// <summary>
	/// Fails the test unless the reply has the expected status, 200 by default, then parses the
	/// body as JSON.
	/// </summary>
	JObject Api (string site, string body, int status = 200)
	{
		var reply = host.Send ("POST", "/" + site + "/QuataRex/MobileApiConnector.aspx", body);
		Assert.Equal (status, reply.Status);
		return JObject.Parse (reply.Body);
	}

	[Fact]
	public void ValidateUserAnswersASessionTokenThatLaterRequestsMustCarry ()
	{
		var login = Api ("on", "{\"type\":\"validate_user\",\"username\":\"alice\",\"pw\":\"secret\"}");
		Assert.Equal (0, (int)login ["errorCode"]);
		// 45 is the Server.SessionTokenLifeMinutes value that SiteHost writes into the on site's
		// Web.config.
		Assert.Equal (45, (int)login ["sessionTokenDurationMinutes"]);

		var push = Api ("on", "{\"type\":\"send_push_message\",\"username\":\"alice\",\"sessionToken\":\"" + login ["sessionToken"] + "\"}");
		Assert.Equal (0, (int)push ["errorCode"]);
		Assert.Equal ("send_push_message", (string)push ["type"]);

		var refused = Api ("on", "{\"type\":\"send_push_message\",\"username\":\"alice\",\"sessionToken\":\"made-up\"}");
		Assert.Equal (9922, (int)refused ["errorCode"]);
		Assert.Equal ("bad token", (string)refused ["errorMessage"]);
	}

	[Theory]
	[InlineData ("send_oath_otp")]
	[InlineData ("no_such_type")]
	public void TypeWhoseSwitchIsNotOnIsRefused (string type)
	{
		Assert.Equal (9666, (int)Api ("off", "{\"type\":\"" + type + "\",\"username\":\"alice\"}", 403) ["errorCode"]);
	}

	[Fact]
	public void FailuresAnswerTheFunnelsErrorCodes ()
	{
		var noType = Api ("on", "{\"username\":\"alice\"}");
		Assert.Equal (9999, (int)noType ["errorCode"]);
		Assert.Equal ("type missing in request", (string)noType ["errorMessage"]);
		Assert.Equal (9899, (int)Api ("on", "not json") ["errorCode"]);
		// The off site's endpoint is a port on which nothing was started, so relaying
		// validate_user fails with 9966.
		Assert.Equal (9966, (int)Api ("off", "{\"type\":\"validate_user\",\"username\":\"alice\"}") ["errorCode"]);
	}

	[Fact]
	public void TraceFileHoldsTheRequestButNeitherPwNorAccountKey ()
	{
		Api ("on", "{\"type\":\"validate_user\",\"username\":\"trace-user\",\"pw\":\"trace-secret\"}");
		var trace = File.ReadAllText (Path.Combine (host.Folder, "on", "App_Data", "trace.log"));
		// The expected text has a space after the colon, the form in which the log holds the
		// request's JSON.
		Assert.Contains ("\"username\": \"trace-user\"", trace);
		Assert.DoesNotContain ("trace-secret", trace);
		Assert.DoesNotContain ("demo-company-key", trace);
	}
}
