/*
 * Lets a component begin work on an IxlaNex session and later shut down.
 */
using DorraNo.IxlaNex.API.News;
namespace DorraNo.IxlaNex.SDK.Samples.Shared {
	public interface IStartable
	{
		void Start( IxlaNexSession session );
		void Shutdown( bool shuttingdown );
	}
}
