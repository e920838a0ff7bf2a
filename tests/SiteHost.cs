using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Xunit;

/// <summary>
/// Serves temporary copies of the site, each with its own Web.config settings, at /on, /off (some
/// switches off, the AuthServer out of reach) and /noaccount, and the stand-in AuthServer at
/// /AuthServer, with nginx and fastcgi-mono-server4.
/// </summary>
public class SiteHost : IDisposable
{
	public readonly string Folder = Path.Combine (Path.GetTempPath (), "site-tests-" + Guid.NewGuid ().ToString ("N"));
	readonly int port = FreePort ();
	readonly List<Process> processes = new List<Process> ();

	public SiteHost ()
	{
		var root = AppDomain.CurrentDomain.BaseDirectory;
		// Climbs from the test binaries' folder until one holds src/Security.csproj; TrimEnd drops
		// a trailing slash so that GetDirectoryName goes up a level instead of only removing the
		// slash.
		while (!File.Exists (Path.Combine (root, "src", "Security.csproj")))
			root = Path.GetDirectoryName (root.TrimEnd ('/'));
		// Keys name the key attribute of Web.config add elements, and a null value removes that
		// element; the off site's endpoint is a port found free on which nothing is started, so
		// its relays fail.
		var sites = new Dictionary<string, Dictionary<string, string>> {
			["on"] = new Dictionary<string, string> { ["Access.AllowIvr"] = "true", ["Server.SessionTokenLifeMinutes"] = "45" },
			["off"] = new Dictionary<string, string> {
				["Access.AllowSendPasscode"] = "false",
				["Server.RESTEndPoint"] = "http://127.0.0.1:" + FreePort () + "/AuthServer/REST/U2F/U2FServer.aspx",
			},
			["noaccount"] = new Dictionary<string, string> { ["Server.CompanyAccount"] = null },
		};
		// fastcgi-mono-server4 reads /applications as comma-separated virtualPath:folder pairs;
		// the loop appends one pair per site.
		var applications = "/AuthServer:" + Path.Combine (root, "stubs", "AuthServer") + "/";
		foreach (var site in sites) {
			var folder = Path.Combine (Folder, site.Key);
			var src = Path.Combine (root, "src");
			foreach (var file in Directory.GetFiles (src, "*.aspx", SearchOption.AllDirectories).Concat (Directory.GetFiles (Path.Combine (src, "bin"), "*.dll"))) {
				var copy = Path.Combine (folder, file.Substring (src.Length + 1));
				Directory.CreateDirectory (Path.GetDirectoryName (copy));
				File.Copy (file, copy);
			}
			if (!site.Value.ContainsKey ("Server.RESTEndPoint"))
				site.Value ["Server.RESTEndPoint"] = Url ("/AuthServer/REST/U2F/U2FServer.aspx");
			var config = XDocument.Load (Path.Combine (src, "Web.config"));
			// ToList takes a snapshot so that removing an element does not disturb the loop;
			// settings the site does not name keep their values.
			foreach (var setting in config.Descendants ("add").Where (a => a.Attribute ("key") != null).ToList ())
				if (site.Value.TryGetValue (setting.Attribute ("key").Value, out var value)) {
					if (value == null)
						setting.Remove ();
					else
						setting.SetAttributeValue ("value", value);
				}
			config.Save (Path.Combine (folder, "Web.config"));
			applications += ",/" + site.Key + ":" + folder + "/";
		}
		var fastcgiPort = FreePort ();
		// daemon off and master_process off keep nginx a single foreground process, the one Start
		// records and Dispose kills; pid, log and temp files go under Folder.
		File.WriteAllText (Path.Combine (Folder, "nginx.conf"), $@"daemon off; master_process off;
pid {Folder}/nginx.pid; error_log {Folder}/error.log; events {{}}
http {{
  access_log off; client_body_temp_path {Folder}; fastcgi_temp_path {Folder};
  server {{
    listen 127.0.0.1:{port};
    location / {{
      fastcgi_pass 127.0.0.1:{fastcgiPort};
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO """";
      fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name;
    }}
  }}
}}");
		Start ("fastcgi-mono-server4", $"/applications={applications} /socket=tcp:127.0.0.1:{fastcgiPort}");
		Start ("nginx", $"-c {Folder}/nginx.conf -p {Folder}");
		// Send gives status 0 while nothing accepts connections; at 500 ms per try, 120 failed
		// tries come to about a minute plus request time before the host cleans up and throws.
		for (var tries = 0; Send ("GET", "/AuthServer/ready", null).Status != 200; tries++) {
			if (tries == 120) {
				Dispose ();
				throw new Exception ("the host did not start");
			}
			Thread.Sleep (500);
		}
	}

	public string Url (string path)
	{
		return "http://127.0.0.1:" + port + path;
	}

	/// <summary>Sends a request and returns the status and body, whatever the status.</summary>
	public (int Status, string Body) Send (string method, string path, string body, string contentType = "application/json")
	{
		var request = (HttpWebRequest)WebRequest.Create (Url (path));
		request.Method = method;
		request.Timeout = 60000;
		if (body != null) {
			request.ContentType = contentType;
			using (var writer = new StreamWriter (request.GetRequestStream ()))
				writer.Write (body);
		}
		HttpWebResponse response;
		try {
			response = (HttpWebResponse)request.GetResponse ();
		} catch (WebException e) when (e.Response != null) {
			response = (HttpWebResponse)e.Response;
		} catch (WebException) {
			return (0, "");
		}
		using (response)
		using (var reader = new StreamReader (response.GetResponseStream ()))
			return ((int)response.StatusCode, reader.ReadToEnd ());
	}

	public static int FreePort ()
	{
		var listener = new TcpListener (IPAddress.Loopback, 0);
		listener.Start ();
		var port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop ();
		return port;
	}

	void Start (string program, string arguments)
	{
		processes.Add (Process.Start (new ProcessStartInfo (program, arguments) { UseShellExecute = false }));
	}

	public void Dispose ()
	{
		foreach (var process in processes)
			if (!process.HasExited)
				process.Kill ();
		Directory.Delete (Folder, true);
	}
}

/// <summary>
/// Binds SiteHost to the "site" name that the test classes' Collection attribute uses.
/// </summary>
[CollectionDefinition ("site")]
public class SiteCollection : ICollectionFixture<SiteHost>
{
}
