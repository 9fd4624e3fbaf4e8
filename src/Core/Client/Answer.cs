/*
 * Wraps a call result as either Content or an Error; HaveError tells them apart, and
 * GetErrorMessage needs Error to be set.
 */
using System;

namespace GARRITIX.Core.Client
{
	public class Answer<T>
	{
		public T Content { get; set; }

		public Exception Error { get; set; }

		public Answer (T content)
		{
			Content = content;
		}

		public Answer()
		{
			
		}

		public Answer(Exception e)
		{
			Error = e;
		}

		public bool HaveError()
		{
			return Error != null;
		}

		public String GetErrorMessage()
		{
			return Error.Message;
		}
	}
}
