/*
 * Attribute usable on any target that carries a contract name and a namespace; unlike the name,
 * the namespace never reads back as null.
 */
using System;

namespace Alvotor.Utilities.ConfigurationSerializer
{
	[AttributeUsage(AttributeTargets.All)]
	public class RobustConfigurationContractAttribute : Attribute
	{
		public string Name
		{
			get {
				return _name;
			}
			set {
				_name = value;
			}
		}
		private string _name;

		public string Namespace
		{
			get {
				// A null or whitespace value given to the setter becomes an empty string on the
				// next read.
				if (String.IsNullOrWhiteSpace (_namespace)) {
					_namespace = "";
				}
				return _namespace;
			}
			set {
				_namespace = value;
			}
		}
		private string _namespace = "";

		public RobustConfigurationContractAttribute()
		{}
	}
}
