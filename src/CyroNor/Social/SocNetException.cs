/*
 * Exception type for the social-network layer's own errors, with or without an inner cause.
 */
using System;

namespace CyroNor.Social
{
	public class SocNetException : Exception
	{
		public SocNetException(string message) : base(message)
		{
		}
		
		public SocNetException(string message, Exception inner_exception) : base(message, inner_exception)
		{
		}
	}
}
