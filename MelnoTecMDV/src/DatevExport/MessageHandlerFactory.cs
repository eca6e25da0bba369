/*
 * Creates a new MessageHandler, returned as IMessageHandler, on each call.
 */
using MelnoTec.DATEVconnect;

namespace TorroNix.DatevExport
{
	public class MessageHandlerFactory 
	{
		public IMessageHandler CreateNewMsgHandler() 
        {
			return new MessageHandler();
		}
	}
}
