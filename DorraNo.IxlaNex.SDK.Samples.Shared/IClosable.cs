/*
 * Lets an object tell its owner through MustClose that it should be closed.
 */
using System;
namespace DorraNo.IxlaNex.SDK.Samples.Shared {
	public interface IClosable {
		event EventHandler MustClose;
	}
}
