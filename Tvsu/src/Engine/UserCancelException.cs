/*
 * Exception type that carries a message and optional inner exception, adding no members of its
 * own.
 */
using System;
namespace Tvsu.Engine
{
	public class UserCancelException : Exception
	{
		public UserCancelException() : base(){}
		public UserCancelException(string msg) : base(msg) {}
		public UserCancelException(string msg, Exception inner) : base(msg, inner) {}
	}
}
