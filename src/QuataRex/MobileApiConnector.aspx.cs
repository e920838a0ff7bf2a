using System;
using System.IO;
using System.Web;

namespace QuataRex
{
	public class MobileApiConnector : System.Web.UI.Page
	{
		protected void Page_Load (object sender, EventArgs e)
		{
			// The site's REST API: the posted JSON goes through the funnel.
			var body = new StreamReader (Request.InputStream).ReadToEnd ();
			Response.ContentType = "application/json";
			Response.Write (JSonHelper.ProcessRequest (body, this));
		}
	}
}
