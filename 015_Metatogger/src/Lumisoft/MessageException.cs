/*
 * An exception that carries only a message and is marked serializable.
 */
namespace Lumisoft
{
	using System;

	[Serializable]
	public class MessageException : Exception
	{
		public MessageException(string message) : base(message)
		{
			
		}
	}
}
