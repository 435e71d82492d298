using System;

namespace Devart.Common
{
	/// <summary>
	/// Base VIO Exception for VIO static classes
	/// </summary>
	public class VioException : System.Exception
    {
		/// <summary>
		/// Constructs new instance of VioException
		/// </summary>
		/// <param name="message">message</param>
		/// <param name="innerException">inner exception</param>
		protected VioException(string message, Exception innerException) : base(message, innerException)
		{
		}

    }
}
