/*
 * Attribute usable on any target that holds a name, a default value and help text as plain
 * strings, stored and returned unchanged.
 */
using System;

namespace Alvotor.Utilities.ConfigurationSerializer
{
	[AttributeUsage(AttributeTargets.All)]
	public class RobustConfigurationMemberAttribute : Attribute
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

		public string DefaultValue
		{
			get {
				return _defaultValue;
			}
			set {
				_defaultValue = value;
			}
		}
		private string _defaultValue;

		public string HelpText
		{
			get {
				return _helpText;
			}
			set {
				_helpText = value;
			}
		}
		private string _helpText;

		/// <summary>
		/// With no constructor arguments, each property is set as a named argument where the
		/// attribute is applied.
		/// </summary>
		public RobustConfigurationMemberAttribute()
		{}
	}
}
