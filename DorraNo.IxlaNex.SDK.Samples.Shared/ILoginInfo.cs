/*
 * Describes login and proxy settings that can be saved and retrieved, and that CxnInfo builds into
 * a ConnectionInfo for a given product name and version.
 */
using Microsoft.Win32;
using DorraNo.IxlaNex.API.News;

namespace DorraNo.IxlaNex.SDK.Samples.Shared {
	public interface ILoginInfo {
		string UserName {get;set;}
		string Password {get;set;}
		string ServerHost {get;set;}
		string ServerPort {get;set;}
		bool DirectConnection {get;set;}
		string ProxyServerName {get;set;}
		string ProxyServerPort {get;set;}
		string ProxyUserName {get;set;}
		string ProxyPassword {get;set;}

		void Save();
		void Retrieve();

		ConnectionInfo CxnInfo( string productname, string productversion );
	}
}
