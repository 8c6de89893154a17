/*
 * Holds the login and proxy settings for a connection and stores them as key=value lines in a text
 * file. Save writes them with both passwords encrypted for the current Windows user and
 * Base64-encoded. Retrieve parses the lines back into the properties, and CxnInfo packs the
 * properties into a ConnectionInfo. Save and Retrieve swallow every exception, so a missing or
 * unreadable file leaves the values held so far.
 */
namespace DorraNo.IxlaNex.SDK.Samples.Shared {
	using System;
	using System.Text;
	using System.IO;
	using System.Security.Cryptography;
	using DorraNo.IxlaNex.API.News;

	public class LoginInfo : ILoginInfo {
		/// <summary>
		/// Each new instance takes the next count modulo the number of file names. With one name
		/// every instance gets index 0; for example, the third instance gives 2 % 1 = 0.
		/// </summary>
		private static int InstanceCount;
		private int m_FileIndex;

		private static string[] FileNames {
			get { return new string[] {
				"LoginInfo.txt"
			};}
		}



		private string m_UserName = string.Empty;
		private string m_Password = string.Empty;
		private string m_ServerHost = string.Empty;
		/// <summary>
		/// Port 443, proxy port 8888 and a direct connection are the values that remain when
		/// Retrieve finds no file or no matching line.
		/// </summary>
		private string m_ServerPort = "443";
		private bool m_DirectInternetCxn = true;
		private string m_ProxyServerName = string.Empty;
		private string m_ProxyServerPort = "8888";
		private string m_ProxyUserName = string.Empty;
		private string m_ProxyPassword = string.Empty;

		public LoginInfo() {
			m_FileIndex = InstanceCount++ % FileNames.Length;
		}

		#region ILoginInfo Members
		public string UserName {
			get { return m_UserName; }
			set { m_UserName = value; }
		}

		public string Password {
			get { return m_Password; }
			set { m_Password = value; }
		}

		public string ServerHost {
			get { return m_ServerHost; }
			set { m_ServerHost = value; }
		}

		public string ServerPort {
			get { return m_ServerPort; }
			set { m_ServerPort = value; }
		}

		public bool DirectConnection {
			get { return m_DirectInternetCxn; }
			set { m_DirectInternetCxn = value; }
		}

		public string ProxyServerName {
			get { return m_ProxyServerName; }
			set { m_ProxyServerName = value; }
		}

		public string ProxyServerPort {
			get { return m_ProxyServerPort; }
			set { m_ProxyServerPort = value; }
		}

		public string ProxyUserName {
			get { return m_ProxyUserName; }
			set { m_ProxyUserName = value; }
		}

		public string ProxyPassword {
			get { return m_ProxyPassword; }
			set { m_ProxyPassword = value; }
		}
		#endregion


		public void Save() {
			try {
				StringBuilder sb = new StringBuilder(200);
				StringWriter sw = new StringWriter(sb);
				sw.WriteLine("UserName=" + UserName);
				sw.WriteLine("ProtectedPassword=" + Protect(Password));
				sw.WriteLine("ServerName=" + ServerHost);
				sw.WriteLine("ServerPort=" + ServerPort);
				sw.WriteLine("DirectConnection=" + DirectConnection.ToString());
				sw.WriteLine("ProxyUserName=" + ProxyUserName);
				sw.WriteLine("ProtectedProxyPassword=" + Protect(ProxyPassword));
				sw.WriteLine("ProxyServerName=" + ProxyServerName);
				sw.WriteLine("ProxyServerPort=" + ProxyServerPort);
				sw.Flush();
				// The whole file is replaced. The name is relative, so it resolves against the
				// process's current directory.
				File.WriteAllText(FileNames[m_FileIndex], sb.ToString());
			} catch (Exception) { /* this data is not crucial so... */ }
		}

		public void Retrieve() {
			try {
				string content = File.ReadAllText(FileNames[m_FileIndex]);
				StringReader sr = new StringReader(content);
				string line;
				while (null != (line = sr.ReadLine())) {
					// A count of 2 splits at the first '=' only, so Base64 values that end in '='
					// padding stay whole. A line without '=', a blank one included, yields one
					// element, so pair[1] throws and reading stops, keeping the fields set by
					// earlier lines.
					string[] pair = line.Split(new char[] { '=' }, 2);
					string key = pair[0].Trim();
					string data = pair[1].Trim();
					switch (key) {
						case "UserName": UserName = data; break;
						// Clear and protected password keys are both accepted; when both appear,
						// the later line wins.
						case "Password": Password = data; break;
						case "ServerName": ServerHost = data; break;
						case "ServerPort": ServerPort = data; break;
						// bool.Parse accepts the True or False text that Save writes.
						case "DirectConnection": DirectConnection = bool.Parse(data); break;
						case "ProxyUserName": ProxyUserName = data; break;
						case "ProxyPassword": ProxyPassword = data; break;
						case "ProtectedPassword": Password = Unprotect(data); break;
						case "ProtectedProxyPassword": ProxyPassword = Unprotect(data); break;
						case "ProxyServerName": ProxyServerName = data; break;
						case "ProxyServerPort": ProxyServerPort = data; break;
					}
				}
			} catch (Exception) { /* this data is not crucial so... */ }
		}

		/// <summary>
		/// Save keeps the passwords encrypted for the current user, so the file holds no clear
		/// text; Retrieve reads them back, and still reads a password written in clear.
		/// </summary>
		private static string Protect(string text) {
			return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
		}

		private static string Unprotect(string data) {
			// Data protected under another Windows user fails to decrypt and throws, which ends
			// Retrieve's reading.
			return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(data), null, DataProtectionScope.CurrentUser));
		}

		/// <summary>
		/// DirectConnection picks only the connection method; the proxy fields are passed either
		/// way.
		/// </summary>
		public ConnectionInfo CxnInfo(string productname, string productversion) {
			return new ConnectionInfo(
				ServerHost,
				ServerPort,
				UserName,
				Password,
				"",
				productname,
				productversion,
				ProxyServerName,
				ProxyServerPort,
				ProxyUserName,
				ProxyPassword,
				DirectConnection ? ConnectionMethod.Direct : ConnectionMethod.HttpProxy,
				"");
		}


	}
}
