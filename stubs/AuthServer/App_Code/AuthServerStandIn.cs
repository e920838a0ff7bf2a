// Stand-in for the remote AuthServer, a sign-in service that can't be had here. Its replies are
// computed from what it receives: the REST endpoint checks the company account and key, issues and
// checks session tokens; any other page answers with what was passed on to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Configuration;
using System.Web.Script.Serialization;

public class AuthServerStandIn : IHttpHandler
{
	static readonly Dictionary<string, DateTime> sessionTokens = new Dictionary<string, DateTime> ();

	public bool IsReusable {
		get { return true; }
	}

	public void ProcessRequest (HttpContext context)
	{
		var body = new StreamReader (context.Request.InputStream).ReadToEnd ();
		var reply = new Dictionary<string, object> ();
		reply ["errorCode"] = 0;
		if (context.Request.Path.EndsWith ("/REST/U2F/U2FServer.aspx", StringComparison.OrdinalIgnoreCase)) {
			Rest (new JavaScriptSerializer ().Deserialize<Dictionary<string, object>> (body), reply);
		} else {
			reply ["path"] = context.Request.Path;
			reply ["method"] = context.Request.HttpMethod;
			reply ["body"] = body;
			reply ["query"] = context.Request.Url.Query;
		}
		context.Response.ContentType = "application/json";
		context.Response.Write (new JavaScriptSerializer ().Serialize (reply));
	}

	static void Rest (Dictionary<string, object> request, Dictionary<string, object> reply)
	{
		var type = Value (request, "type");
		reply ["type"] = type;
		reply ["errorMessage"] = "";
		if (Value (request, "spAccountLoginName") != WebConfigurationManager.AppSettings ["Server.CompanyAccount"] ||
		    Value (request, "spAccountLoginKey") != WebConfigurationManager.AppSettings ["Server.CompanyAccountKey"]) {
			reply ["errorCode"] = 1;
			reply ["errorMessage"] = "company account or key refused";
		} else if (type == "validate_user" || type == "validate_u2f_user") {
			var minutes = Convert.ToInt32 (Value (request, "sessionTokenDurationMinutes"));
			var sessionToken = Guid.NewGuid ().ToString ("N");
			lock (sessionTokens)
				sessionTokens [sessionToken] = DateTime.UtcNow.AddMinutes (minutes);
			reply ["username"] = Value (request, "username");
			reply ["sessionToken"] = sessionToken;
			reply ["sessionTokenDurationMinutes"] = minutes;
		} else if (type == "is_session_token_valid") {
			DateTime expires;
			lock (sessionTokens) {
				if (!sessionTokens.TryGetValue (Value (request, "sessionToken") ?? "", out expires) || expires < DateTime.UtcNow) {
					reply ["errorCode"] = 2;
					reply ["errorMessage"] = "session token not valid";
				}
			}
		} else {
			reply ["username"] = Value (request, "username");
		}
	}

	static string Value (Dictionary<string, object> request, string key)
	{
		object value;
		return request.TryGetValue (key, out value) && value != null ? value.ToString () : null;
	}
}
