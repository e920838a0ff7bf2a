/*
 * The relay falls back to a JSON error from JSonHelper.FormatError in three cases: missing server
 * settings give 9999, a refused access switch gives 9666 with status 403, and a relay that throws
 * gives 9966; the checks run in that order, so missing settings are reported even for a refused
 * type.
 */
using System;
using System.IO;
using System.Net;
using System.Web.UI;
using Newtonsoft.Json.Linq;

namespace QuataRex
{
	public class WebUtil
	{
		/// <summary>
		/// Passes the page's request on to the AuthServer page at authServerPath (on the host of
		/// Server.RESTEndPoint) and writes its reply as the page's response. A null request type
		/// names no access switch.
		/// </summary>
		public static void ProcessAuthServerRestRequest (Page page, string authServerPath, string requestType)
		{
			object processedResponse;
			var statusMsg = string.Empty;
			page.Response.ContentType = "application/json";
			// A true result means a setting is missing, and statusMsg names it.
			if (JSonHelper.GetServerParameters (ref statusMsg)) {
				processedResponse = JSonHelper.FormatError ("generic", statusMsg, 9999);
			} else if (requestType != null && !ApiSecurity.CheckApiAccess (requestType)) {
				page.Response.StatusCode = 403;
				processedResponse = JSonHelper.FormatError (requestType, " Request type is not authorized. Change confguration settings to permit this request type.", 9666);
			} else {
				try {
					var endPoint = new Uri (JSonHelper.ServerRestEndPoint);
					// Only scheme, host and port of the REST endpoint are kept: an endpoint on
					// some host and port 5000, authServerPath /AuthServer/Listener.aspx and query
					// ?id=7 give that host, port 5000 and /AuthServer/Listener.aspx?id=7.
					var request = (HttpWebRequest)WebRequest.Create (endPoint.GetLeftPart (UriPartial.Authority) + authServerPath + page.Request.Url.Query);
					request.Method = page.Request.HttpMethod;
					if (!string.IsNullOrEmpty (page.Request.ContentType))
						request.ContentType = page.Request.ContentType;
					if (page.Request.ContentLength > 0) {
						using (var body = request.GetRequestStream ())
							page.Request.InputStream.CopyTo (body);
					}
					// GetResponse throws on an error status too, so an AuthServer error reply is
					// not relayed but turned into 9966 with the exception's message.
					using (var response = (HttpWebResponse)request.GetResponse ())
					using (var reader = new StreamReader (response.GetResponseStream ())) {
						page.Response.ContentType = response.ContentType;
						page.Response.Write (reader.ReadToEnd ());
					}
					return;
				} catch (Exception e) {
					processedResponse = JSonHelper.FormatError (requestType ?? "generic", e.Message, 9966);
				}
			}
			page.Response.Write (JToken.FromObject (processedResponse).ToString ());
		}
	}
}
