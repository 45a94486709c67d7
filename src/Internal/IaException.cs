/*
 * Exception of the editor layer, with an optional error code.
 */
using System;

namespace TalleRia.InterActive.Internal
{
	public class IaException : Exception
	{
		/// <summary>
		/// Stays 0 for the constructors that take no code, so ErrorCode cannot tell those apart
		/// from an explicit code of 0.
		/// </summary>
		private readonly int errorCode;

		public IaException() : base()
		{
		}

		/// <summary>
		/// The message is built from the code: 12 gives "error 12".
		/// </summary>
		public IaException(int errorCode) : base("error " + errorCode)
		{
			this.errorCode = errorCode;
		}

		public IaException(string errorText) : base(errorText)
		{
		}

		public IaException(int errorCode, string errorText) : base(errorText)
		{
			this.errorCode = errorCode;
		}

		public int ErrorCode
		{
			get { return errorCode; }
		}
	}
}
