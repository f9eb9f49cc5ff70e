/*
 * Exception type for errors on the Navision side; Importer catches it when a reference source
 * field cannot be read.
 */
using System.Runtime.Serialization;
using System;

namespace Selletec.ErpLink.Navision
{
	[Serializable]
	public class NavisionException : Exception
	{
		public NavisionException()
			: base("Unknown error during working with Navision side.")
		{
		}

		public NavisionException(string message) : base(message)
		{
		}

		public NavisionException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Needed so the Serializable exception can be rebuilt from serialized data.
		/// </summary>
		protected NavisionException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
