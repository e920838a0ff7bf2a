// Stand-in for the remote AuthServer, a sign-in service that can't be had here. Its replies are
// computed from what it receives: any page answers with what was passed on to it.
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Script.Serialization;

public class AuthServerStandIn : IHttpHandler
{
	public bool IsReusable {
		get { return true; }
	}

	public void ProcessRequest (HttpContext context)
	{
		var body = new StreamReader (context.Request.InputStream).ReadToEnd ();
		var reply = new Dictionary<string, object> ();
		reply ["errorCode"] = 0;
		reply ["path"] = context.Request.Path;
		reply ["method"] = context.Request.HttpMethod;
		reply ["body"] = body;
		reply ["query"] = context.Request.Url.Query;
		context.Response.ContentType = "application/json";
		context.Response.Write (new JavaScriptSerializer ().Serialize (reply));
	}
}
