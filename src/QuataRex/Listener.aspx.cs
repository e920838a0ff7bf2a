/*
 * Page whose load passes itself and its path to WebUtil.ProcessAuthServerRestRequest with a null
 * request type.
 */
using System;
using System.Web;

namespace QuataRex
{
	public class Listener : System.Web.UI.Page
	{
		protected void Page_Load (object sender, EventArgs e)
		{
			WebUtil.ProcessAuthServerRestRequest (this, "/AuthServer/Listener.aspx", null);
		}
	}
}
