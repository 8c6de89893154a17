/*
 * Signature for requests to read a story, given rid, format and showchained.
 */
namespace DorraNo.IxlaNex.SDK.Samples.Shared {
	public delegate void ReadStoryEventHandler( string rid, string format, bool showchained );
}
