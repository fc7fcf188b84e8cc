/*
 * Exception type that adds no members; each of its four constructors only forwards its arguments
 * to the matching Exception base constructor.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Alvotor.Utilities.ConfigurationSerializer
{
	public class RobustConfigurationException : Exception
	{
		public RobustConfigurationException()
			: base()
		{
		}

		public RobustConfigurationException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Serialization constructor: rebuilds the exception from serialized data.
		/// </summary>
		public RobustConfigurationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public RobustConfigurationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
