/*
 * Page whose load passes itself, its path and ApiSecurity.IVR_PUSH to
 * WebUtil.ProcessAuthServerRestRequest.
 */
using System;
using System.Web;

namespace QuataRex
{
	public class MessageReceiver : System.Web.UI.Page
	{
		protected void Page_Load (object sender, EventArgs e)
		{
			WebUtil.ProcessAuthServerRestRequest (this, "/AuthServer/MessageReceiver.aspx", ApiSecurity.IVR_PUSH);
		}
	}
}
