/*
 * Exception type that carries only a message, passed to Exception.
 */
using System;


namespace GARRITIX.Core
{
	public class CoreException : Exception
	{
		public CoreException (string message) : base(message) { }
	}
}
