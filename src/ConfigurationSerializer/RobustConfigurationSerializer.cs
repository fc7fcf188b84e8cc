/*
 * Writes an object of a chosen type to an XML stream and reads it back. It uses reflection over
 * members tagged with RobustConfigurationMember, on classes tagged with
 * RobustConfigurationContract. Serialize builds the root from the contract's name and namespace.
 * WriteMembers and WriteMember then walk properties and fields, and WriteValue turns each value
 * into text or nested elements, recursing into structs, arrays, lists, dictionaries and contract
 * classes. Deserialize mirrors this through ReadMembers, ReadMember and ReadValue, which fall back
 * to the member's DefaultValue text when an element is missing or will not parse. Both directions
 * share the element-name properties, so a document reads back fully only with the same names it
 * was written with.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Xml;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.ConfigurationSerializer
{
	/// <summary>
	/// Holds the target type fixed at construction plus naming and format settings, and no per-call
	/// state, so one instance can run several Serialize and Deserialize calls in turn.
	/// </summary>
	public class RobustConfigurationSerializer
	{
		/// <summary>
		/// Name of the XML attribute that carries a member's HelpText when writing; the read path
		/// never looks at attributes.
		/// </summary>
		private string _attribute_HelpText_Label = "Note";
		/// <summary>
		/// Starts as the round-trip specifier "o"; the different fallback in the getter applies
		/// only after a caller sets a blank value.
		/// </summary>
		private string _format_DateTime = "o";
		private string _elementName_Array_Entry = "Element";
		private string _elementName_List_Entry = "Entry";
		private string _elementName_Dictionary_Entry = "Entry";
		private string _elementName_Dictionary_Key = "Key";
		private string _elementName_Dictionary_Value = "Value";

		/// <summary>
		/// Assigned only by the constructor; every contract lookup and the instance built by
		/// Deserialize come from this type.
		/// </summary>
		private Type _targetType;

		public Type TargetType {
			get { return _targetType; }
			private set { _targetType = value; }
		}

		/// <summary>
		/// Each getter here repairs a null or whitespace-only value to its default and stores it
		/// back, so a caller who assigns an empty name still gets a usable XML name.
		/// </summary>
		public string Attribute_HelpText_Label {
			get {
				if (string.IsNullOrWhiteSpace(_attribute_HelpText_Label)) {
					_attribute_HelpText_Label = "Note";
				}
				return _attribute_HelpText_Label;
			}
			set { _attribute_HelpText_Label = value; }
		}

		/// <summary>
		/// Only the write path uses this format; ReadValue parses dates with DateTime.Parse and
		/// ignores this setting.
		/// </summary>
		public string Format_DateTime {
			get {
				if (string.IsNullOrWhiteSpace(_format_DateTime)) {
					_format_DateTime = "yyyy/MM/dd HH:mm:ss.fff";
				}
				return _format_DateTime;
			}
			set { _format_DateTime = value; }
		}

		/// <summary>
		/// ReadValue counts and reads only children with exactly this name, so items written under
		/// another name are not read back.
		/// </summary>
		public string ElementName_Array_Entry {
			get {
				if (string.IsNullOrWhiteSpace(_elementName_Array_Entry)) {
					_elementName_Array_Entry = "Element";
				}
				return _elementName_Array_Entry;
			}
			set { _elementName_Array_Entry = value; }
		}
		/// <summary>
		/// Lists and dictionaries both default to "Entry"; they do not clash because each
		/// collection only looks at the direct children of its own element.
		/// </summary>
		public string ElementName_List_Entry {
			get {
				if (string.IsNullOrWhiteSpace(_elementName_List_Entry)) {
					_elementName_List_Entry = "Entry";
				}
				return _elementName_List_Entry;
			}
			set { _elementName_List_Entry = value; }
		}
		public string ElementName_Dictionary_Entry {
			get {
				if (string.IsNullOrWhiteSpace(_elementName_Dictionary_Entry)) {
					_elementName_Dictionary_Entry = "Entry";
				}
				return _elementName_Dictionary_Entry;
			}
			set { _elementName_Dictionary_Entry = value; }
		}

		/// <summary>
		/// Key and value each get their own child element inside every dictionary entry element.
		/// </summary>
		public string ElementName_Dictionary_Key {
			get {
				if (string.IsNullOrWhiteSpace(_elementName_Dictionary_Key)) {
					_elementName_Dictionary_Key = "Key";
				}
				return _elementName_Dictionary_Key;
			}
			set { _elementName_Dictionary_Key = value; }
		}

		public string ElementName_Dictionary_Value {
			get {
				if (string.IsNullOrWhiteSpace(_elementName_Dictionary_Value)) {
					_elementName_Dictionary_Value = "Value";
				}
				return _elementName_Dictionary_Value;
			}
			set { _elementName_Dictionary_Value = value; }
		}

		/// <summary>
		/// The type is not checked here; a type lacking the contract attribute fails only when
		/// Serialize or Deserialize runs.
		/// </summary>
		public RobustConfigurationSerializer (Type type)
		{
			TargetType = type;
		}

		/// <summary>
		/// Resolves the root name and namespace from the target type's contract, writes every
		/// configuration member under the root, and saves the whole document in one step at the
		/// end, so nothing reaches the stream if a member throws first.
		/// </summary>
		public void Serialize (Stream stream, object item)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			if (item == null)
				throw new ArgumentNullException("item");

			RobustConfigurationContractAttribute configurationContract = null;
			// Passing true includes inherited attributes; if several match, the last one
			// enumerated wins.
			foreach (object attribute in TargetType.GetCustomAttributes(true)) {
				if (attribute is RobustConfigurationContractAttribute)
					configurationContract = (attribute as RobustConfigurationContractAttribute);
			}
			if (configurationContract == null) {
				throw new RobustConfigurationException("Class (" + TargetType.FullName + ") must possess RobustConfigurationContract attribute");
			}
			// Example: a class named AppSettings whose contract Name is "Settings" gets a
			// <Settings> root; with a blank Name it gets <AppSettings>.
			string name = TargetType.Name;
			if (!string.IsNullOrWhiteSpace(configurationContract.Name))
				name = configurationContract.Name;
			string xmlNamespace = configurationContract.Namespace;

			XmlDocument doc = new XmlDocument();
			// Children created later with the same namespace inherit it from the root, so the
			// declaration appears once at the top.
			XmlElement root = doc.CreateElement (name, xmlNamespace);
			doc.AppendChild (root);
			WriteMembers (xmlNamespace, root, TargetType, item);
			doc.Save (stream);
		}

		/// <summary>
		/// Properties are visited before fields, so property elements come first in the output.
		/// Private members declared on base classes are not returned by these reflection calls, so
		/// they are neither written nor read.
		/// </summary>
		private void WriteMembers (string xmlNamespace, XmlElement container, Type type, object item)
		{
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (property.CanRead)
					WriteMember (xmlNamespace, container, property, property.GetGetMethod(true).Invoke(item, null));

			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				WriteMember (xmlNamespace, container, field, field.GetValue(item));
		}

		private void WriteMember (string xmlNamespace, XmlElement container, MemberInfo memberInfo, object memberValue)
		{
			if (container == null)
				throw new ArgumentNullException("container");

			if (memberInfo == null)
				throw new ArgumentNullException("memberInfo");

			RobustConfigurationMemberAttribute memberData = null;
			// Only an attribute found directly on this member counts; members without it are
			// skipped entirely.
			foreach (object attribute in memberInfo.GetCustomAttributes(typeof(RobustConfigurationMemberAttribute),false)) {
				if (attribute is RobustConfigurationMemberAttribute)
					memberData = (attribute as RobustConfigurationMemberAttribute);
			}
			if (memberData == null) {
				// Not a configuration member.
				return;
			}

			string name = memberInfo.Name;
			if (!string.IsNullOrWhiteSpace (memberData.Name))
				name = memberData.Name;
			// The element is appended before its value is written, so a null member still appears
			// as an empty element.
			XmlElement element = container.OwnerDocument.CreateElement(name, xmlNamespace);
			container.AppendChild (element);
			if (!string.IsNullOrWhiteSpace (memberData.HelpText))
				element.SetAttribute(Attribute_HelpText_Label, memberData.HelpText);

			// Exactly one branch runs, and the declared member type, not the runtime type of the
			// value, decides how WriteValue formats it.
			if (memberInfo.MemberType == MemberTypes.Field)
				WriteValue(xmlNamespace, element, ((FieldInfo)memberInfo).FieldType, memberValue);
			if (memberInfo.MemberType == MemberTypes.Property)
				WriteValue(xmlNamespace, element, ((PropertyInfo)memberInfo).PropertyType, memberValue);
		}

		/// <summary>
		/// Dispatches on the declared type's full name, in order: primitives, well-known library
		/// types, enums, other structs, arrays, List, Dictionary, then contract classes; any other
		/// type throws.
		/// </summary>
		private void WriteValue (string xmlNamespace, XmlElement element, Type memberType, object memberValue)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			if (memberType == null)
				throw new ArgumentNullException("memberType");

			if (memberValue == null) {
				// Leave empty (don't save--let default take place)
				return;
			}

			// A nullable member that holds a value is boxed as its underlying type.
			memberType = Nullable.GetUnderlyingType(memberType) ?? memberType;

			// Written as True or False; reading accepts these or T and F in any case.
			if (memberType.FullName.Equals("System.Boolean")) {
				bool value = (bool)memberValue;
				if (value)
					element.InnerText = "True";
				else
					element.InnerText = "False";
			}
			else if (memberType.FullName.Equals("System.Byte")) {
				element.InnerText = memberValue.ToString();
			}
			else if (memberType.FullName.Equals("System.SByte")) {
				element.InnerText = memberValue.ToString();
			}
			else if (memberType.FullName.Equals("System.Char")) {
				element.InnerText = memberValue.ToString();
			}
			else if (memberType.FullName.Equals("System.Int16")) {
				element.InnerText = memberValue.ToString();
			}
			else if (memberType.FullName.Equals("System.UInt16")) {
				element.InnerText = memberValue.ToString();
			}
			else if (memberType.FullName.Equals("System.Int32")) {
				element.InnerText = memberValue.ToString();
			}
			else if (memberType.FullName.Equals("System.UInt32")) {
				element.InnerText = memberValue.ToString();
			}
			else if (memberType.FullName.Equals("System.Int64")) {
				element.InnerText = memberValue.ToString();
			}
			else if (memberType.FullName.Equals("System.UInt64")) {
				element.InnerText = memberValue.ToString();
			}
			else if (memberType.FullName.Equals("System.Single")) {
				// Floating-point and decimal values use the current culture's ToString, and
				// ReadValue parses with the current culture, so text written where the decimal
				// separator is a comma may not parse where it is a period.
				element.InnerText = memberValue.ToString();
			}
			else if (memberType.FullName.Equals("System.Double")) {
				element.InnerText = memberValue.ToString();
			}
			else if (memberType.FullName.Equals("System.Decimal")) {
				element.InnerText = memberValue.ToString();
			}
			else if (memberType.FullName.Equals("System.String")) {
				// A null-or-whitespace string leaves the element empty; on reading, the present
				// but empty element yields an empty string, not the member's default.
				if (!string.IsNullOrWhiteSpace(memberValue.ToString())) {
					element.InnerText = memberValue.ToString();
				}
			}
			else if (memberType.FullName.Equals("System.Guid")) {
				element.InnerText = memberValue.ToString();
			}
			else if (memberType.FullName.Equals("System.Drawing.Color")) {
				// Written with the ToHexString extension and read back with
				// ColorExtensions.FromHexString, so both must agree on the text form.
				element.InnerText = ((Color)memberValue).ToHexString();
			}
			else if (memberType.FullName.Equals("System.DateTime")) {
				DateTime dt = (DateTime)memberValue;
				// With the default "o" setting the text carries full precision and offset
				// information, which DateTime.Parse can read back.
				element.InnerText = dt.ToString(Format_DateTime);
			}
			else if (memberType.FullName.Equals("System.TimeSpan")) {
				// TimeSpan's default text, such as "01:30:00" for ninety minutes, is a form
				// TimeSpan.Parse accepts.
				element.InnerText = memberValue.ToString();
			}
			else if (memberType.FullName.Equals("System.IO.DriveInfo")) {
				// Only the drive's name is kept, and reading rebuilds a DriveInfo from that name.
				element.InnerText = ((DriveInfo)memberValue).Name;
			}
			else if (memberType.FullName.Equals("System.IO.DirectoryInfo")) {
				// FullName is always absolute, so a relative path is saved resolved against the
				// current directory at write time.
				element.InnerText = ((DirectoryInfo)memberValue).FullName;
			}
			else if (memberType.FullName.Equals("System.IO.FileInfo")) {
				element.InnerText = ((FileInfo)memberValue).FullName;
			}
			else if (memberType.FullName.Equals("System.Net.IPAddress")) {
				element.InnerText = memberValue.ToString();
			}
			else if (memberType.FullName.Equals("System.Net.NetworkInformation.PhysicalAddress")) {
				// PhysicalAddress writes hexadecimal digits without separators, which
				// PhysicalAddress.Parse accepts.
				element.InnerText = memberValue.ToString();
			}
			else if (memberType.IsEnum) {
				// An enum is written by name; a combined flags value becomes a comma list, which
				// Enum.Parse reads back.
				element.InnerText = memberValue.ToString();
			}
			else if (memberType.IsValueType) {
				// Any other struct writes every instance field, public or private, as a child
				// named after the field, recursing into that field's declared type. No member
				// attribute is required at this level.
				foreach (FieldInfo field in memberType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
					XmlElement subElement = element.OwnerDocument.CreateElement(field.Name, xmlNamespace);
					element.AppendChild (subElement);
					WriteValue (xmlNamespace, subElement, field.FieldType, field.GetValue(memberValue));
				}
			}
			else if (memberType.IsArray) {
				// Each item becomes its own entry element in array order; a null item leaves an
				// empty entry.
				Type type = memberType.GetElementType();
				foreach (object value in (memberValue as Array)) {
					XmlElement subElement = element.OwnerDocument.CreateElement(ElementName_Array_Entry, xmlNamespace);
					element.AppendChild (subElement);
					WriteValue (xmlNamespace, subElement, type, value);
				}
			}
			else if (memberType.FullName.StartsWith("System.Collections.Generic.List")) {
				// Matched by name prefix; the first generic argument gives the declared item type
				// used for every entry.
				Type type = memberType.GetGenericArguments()[0];
				foreach (object value in (memberValue as IList)) {
					XmlElement subElement = element.OwnerDocument.CreateElement(ElementName_List_Entry, xmlNamespace);
					element.AppendChild (subElement);
					WriteValue (xmlNamespace, subElement, type, value);
				}
			}
			else if (memberType.FullName.StartsWith("System.Collections.Generic.Dictionary")) {
				Type keyType = memberType.GetGenericArguments()[0];
				Type valueType = memberType.GetGenericArguments()[1];

				IDictionary dictionary = (memberValue as IDictionary);
				// Each pair becomes an Entry holding a Key child and a Value child, in the
				// dictionary's own enumeration order.
				foreach (object key in dictionary.Keys) {
					XmlElement subElement = element.OwnerDocument.CreateElement(ElementName_Dictionary_Entry, xmlNamespace);
					element.AppendChild (subElement);

					XmlElement keyElement = element.OwnerDocument.CreateElement(ElementName_Dictionary_Key, xmlNamespace);
					subElement.AppendChild (keyElement);
					WriteValue (xmlNamespace, keyElement, keyType, key);

					XmlElement valueElement = element.OwnerDocument.CreateElement(ElementName_Dictionary_Value, xmlNamespace);
					subElement.AppendChild (valueElement);
					WriteValue (xmlNamespace, valueElement, valueType, dictionary[key]);
				}
			}
			else if (memberType.IsClass) {
				RobustConfigurationContractAttribute configurationContract = null;
				foreach (object attribute in memberType.GetCustomAttributes(true)) {
					if (attribute is RobustConfigurationContractAttribute)
						configurationContract = (attribute as RobustConfigurationContractAttribute);
				}
				if (configurationContract == null) {
					throw new RobustConfigurationException("Class ("+ memberType.FullName +") must possess RobustConfigurationContract attribute");
				}
				string name = memberType.Name;
				if (!string.IsNullOrWhiteSpace(configurationContract.Name))
					name = configurationContract.Name;
				// Reassigning the parameter switches the namespace only for this subtree; sibling
				// members keep the caller's namespace.
				xmlNamespace = configurationContract.Namespace;

				XmlElement subElement = element.OwnerDocument.CreateElement(name, xmlNamespace);
				element.AppendChild (subElement);
				WriteMembers (xmlNamespace, subElement, memberType, memberValue);
			}
			else
				throw new RobustConfigurationException("Unable to serialize "+ memberType.Name);
		}

		/// <summary>
		/// The instance is created before reading, so values set by its constructor survive for
		/// every member that ReadValue returns null for.
		/// </summary>
		public object Deserialize (Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			// The true argument allows a non-public parameterless constructor; a type without any
			// parameterless constructor throws here.
			object result = Activator.CreateInstance(TargetType, true);

			RobustConfigurationContractAttribute configurationContract = null;
			foreach (object attribute in TargetType.GetCustomAttributes(true)) {
				if (attribute is RobustConfigurationContractAttribute)
					configurationContract = (attribute as RobustConfigurationContractAttribute);
			}
			if (configurationContract == null) {
				throw new RobustConfigurationException("Class ("+ TargetType.FullName +") must possess RobustConfigurationContract attribute");
			}

			XmlDocument doc = new XmlDocument();
			// With no resolver, the document's external DTDs or entities are not fetched while
			// loading.
			doc.XmlResolver = null;
			doc.Load(stream);
			// Strips leading XML declaration nodes so the first child is no longer the
			// declaration.
			while (doc.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
				doc.RemoveChild(doc.FirstChild);

			string name = TargetType.Name;
			if (!string.IsNullOrWhiteSpace(configurationContract.Name))
				name = configurationContract.Name;
			XmlElement root = doc.DocumentElement;
			if (root == null)
				throw new XmlException("Document missing root");
			// Name is the qualified name, so a root written with a prefix fails this check even
			// when its namespace is right.
			if (!root.Name.Equals(name))
				throw new RobustConfigurationException("Invalid document root");
			if (!root.NamespaceURI.Equals(configurationContract.Namespace))
				throw new RobustConfigurationException("Invalid document namespace");

			ReadMembers (root, result, TargetType);
			return result;
		}

		/// <summary>
		/// Only writable properties are read, so a tagged read-only property is written by
		/// Serialize but ignored here.
		/// </summary>
		private void ReadMembers (XmlElement container, object item, Type type)
		{
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (property.CanWrite)
					ReadMember (container, property, item);

			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				ReadMember (container, field, item);
		}

		private void ReadMember (XmlElement container, MemberInfo memberInfo, object item)
		{
			if (container == null)
				throw new ArgumentNullException("container");

			if (memberInfo == null)
				throw new ArgumentNullException("memberInfo");

			RobustConfigurationMemberAttribute memberData = null;
			foreach (object attribute in memberInfo.GetCustomAttributes(typeof(RobustConfigurationMemberAttribute),false)) {
				if (attribute is RobustConfigurationMemberAttribute)
					memberData = (attribute as RobustConfigurationMemberAttribute);
			}
			if (memberData == null) {
				// Not a configuration member.
				return;
			}

			string name = memberInfo.Name;
			if (!string.IsNullOrWhiteSpace (memberData.Name))
				name = memberData.Name;
			// The indexer returns the first direct child element with this exact name, or null
			// when there is none, which ReadValue treats as absent.
			XmlElement element = container [name];

			if (memberInfo.MemberType == MemberTypes.Field) {
				// A null result leaves the field untouched. Example: an int member with no element
				// and DefaultValue "5" becomes 5; with no default it keeps its constructor value.
				object value = ReadValue(element, ((FieldInfo)memberInfo).FieldType, memberData.DefaultValue);
				if (value != null)
					((FieldInfo)memberInfo).SetValue (item, value);
			}

			if (memberInfo.MemberType == MemberTypes.Property) {
				object value = ReadValue(element, ((PropertyInfo)memberInfo).PropertyType, memberData.DefaultValue);
				// The setter is invoked even when non-public, but only for a non-null value.
				object[] param = new object[] { value };
				if (value != null)
					((PropertyInfo)memberInfo).GetSetMethod(true).Invoke (item, param);
			}
		}

		/// <summary>
		/// Returns a boxed value, or null to mean "leave the member as it is". Scalar types try the
		/// element text first, then the default text, and swallow parse failures. Unsupported types
		/// return null instead of throwing as writing does.
		/// </summary>
		private object ReadValue (XmlElement element, Type memberType, string defaultValue)
		{
			if (memberType == null)
				throw new ArgumentNullException("memberType");

			// Unwrapped so that Nullable members parse as their underlying type; a missing element
			// leaves such a member unchanged rather than setting it to null.
			memberType = Nullable.GetUnderlyingType(memberType) ?? memberType;

			if (memberType.FullName.Equals("System.Boolean")) {
				if (element != null) {
					// Element text accepts True, T, False or F in any case, while the default
					// accepts only True or False; example: a default of "T" gives null.
					if (element.InnerText.Equals("True", StringComparison.OrdinalIgnoreCase) || element.InnerText.Equals("T", StringComparison.OrdinalIgnoreCase)) {
						return true;
					}
					if (element.InnerText.Equals("False", StringComparison.OrdinalIgnoreCase) || element.InnerText.Equals("F", StringComparison.OrdinalIgnoreCase)) {
						return false;
					}
				}
				if (defaultValue != null) {
					if (defaultValue.Equals("True", StringComparison.OrdinalIgnoreCase))
						return true;
					if (defaultValue.Equals("False", StringComparison.OrdinalIgnoreCase))
						return false;
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.SByte")) {
				if (element != null) {
					try {
						// Parse uses the current culture and throws on empty or invalid text; the
						// catch sends control on to the default.
						return sbyte.Parse(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return sbyte.Parse(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.Byte")) {
				if (element != null) {
					try {
						// Out-of-range text such as "300" throws OverflowException, which is
						// caught, so the default is tried next.
						return byte.Parse(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return byte.Parse(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.Char")) {
				if (element != null) {
					try {
						// char.Parse needs exactly one character; "ab" or an empty element fails
						// and falls through to the default.
						return char.Parse(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return char.Parse(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.Int16")) {
				if (element != null) {
					try {
						return short.Parse(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return short.Parse(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.UInt16")) {
				if (element != null) {
					try {
						return ushort.Parse(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return ushort.Parse(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.Int32")) {
				if (element != null) {
					try {
						return int.Parse(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return int.Parse(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.UInt32")) {
				if (element != null) {
					try {
						return uint.Parse(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return uint.Parse(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.Int64")) {
				if (element != null) {
					try {
						return long.Parse(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return long.Parse(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.UInt64")) {
				if (element != null) {
					try {
						return ulong.Parse(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return ulong.Parse(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.Single")) {
				if (element != null) {
					try {
						return float.Parse(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return float.Parse(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.Double")) {
				if (element != null) {
					try {
						return double.Parse(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return double.Parse(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.Decimal")) {
				if (element != null) {
					try {
						return decimal.Parse(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return decimal.Parse(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.String")) {
				if (element != null) {
					try {
						// Any present element wins, even an empty one, so the default applies only
						// when the element is missing.
						return element.InnerText;
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return defaultValue;
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.Guid")) {
				if (element != null) {
					try {
						return new Guid(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					// Two keywords are recognised: Empty gives the all-zero Guid, and New creates
					// a different Guid on every read that falls back to it.
					if (defaultValue.Equals("Empty", StringComparison.OrdinalIgnoreCase))
						return Guid.Empty;
					if (defaultValue.Equals("New", StringComparison.OrdinalIgnoreCase))
						return Guid.NewGuid();
					try {
						return new Guid(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.Drawing.Color")) {
				if (element != null) {
					try {
						return ColorExtensions.FromHexString(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return ColorExtensions.FromHexString(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.DateTime")) {
				if (element != null) {
					try {
						// DateTime.Parse uses the current culture and ignores Format_DateTime.
						return DateTime.Parse(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return DateTime.Parse(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.TimeSpan")) {
				if (element != null) {
					try {
						return TimeSpan.Parse(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return TimeSpan.Parse(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.IO.DriveInfo")) {
				if (element != null) {
					try {
						// DriveInfo rejects names that do not denote a drive; the exception is
						// caught and the default is tried.
						return new DriveInfo(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return new DriveInfo(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.IO.DirectoryInfo")) {
				if (element != null) {
					try {
						// The directory need not exist; only path syntax errors make this fall
						// through.
						return new DirectoryInfo(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return new DirectoryInfo(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.IO.FileInfo")) {
				if (element != null) {
					try {
						return new FileInfo(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return new FileInfo(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.Net.IPAddress")) {
				if (element != null) {
					try {
						return IPAddress.Parse(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return IPAddress.Parse(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.FullName.Equals("System.Net.NetworkInformation.PhysicalAddress")) {
				if (element != null) {
					try {
						return PhysicalAddress.Parse(element.InnerText);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return PhysicalAddress.Parse(defaultValue);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.IsEnum) {
				if (element != null) {
					try {
						// Element text is trimmed and matched case-insensitively; numeric text is
						// also accepted by Enum.Parse.
						return Enum.Parse(memberType, element.InnerText.Trim(), true);
					}
					catch {
					}
				}
				if (defaultValue != null) {
					try {
						return Enum.Parse(memberType, defaultValue, true);
					}
					catch {
					}
				}
				return null;
			}
			else if (memberType.IsValueType) {
				// The struct starts zeroed and is always returned, even with no element, so a
				// struct member is overwritten with zeros when its element is missing. The default
				// text is never used here.
				object result = Activator.CreateInstance(memberType, true);
				if (element != null) {
					foreach (FieldInfo field in memberType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
						XmlElement subElement = element[field.Name];
						if (subElement != null) {
							// Nested fields have no default text, so an unreadable field keeps its
							// zero value.
							object value = ReadValue(subElement, field.FieldType, null);
							if (value != null)
								field.SetValue (result, value);
						}
					}
				}
				return result;
			}
			else if (memberType.IsArray) {
				Type type = memberType.GetElementType();
				// Counts matching entries in a first pass so the array can be allocated at its
				// exact length, then fills it in a second pass.
				int count = 0;
				if (element != null) {
					foreach (object node in element.ChildNodes) {
						XmlElement childElement = node as XmlElement;
						if (childElement != null && childElement.Name.Equals(ElementName_Array_Entry))
							count += 1;
					}
				}
				Array array = (Array)Activator.CreateInstance(type.MakeArrayType(), new object[]{ count });
				if (element != null) {
					int index = 0;
					foreach (object node in element.ChildNodes) {
						XmlElement childElement = node as XmlElement;
						if (childElement != null && childElement.Name.Equals(ElementName_Array_Entry)) {
							object value = ReadValue(childElement, type, null);
							// An unreadable item still occupies its slot, set to null or the
							// element type's default value.
							array.SetValue(value, index);
							index += 1;
						}
					}
				}
				// An empty array replaces the member only when the default is "New"; otherwise
				// null keeps the existing value. Example: <Items/> with no default leaves the old
				// array in place.
				if (array.Length > 0)
					return array;
				if (defaultValue != null && defaultValue.Equals("New", StringComparison.OrdinalIgnoreCase))
					return array;
				return null;
			}
			else if (memberType.FullName.StartsWith("System.Collections.Generic.List")) {
				Type type = memberType.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(type), true);
				if (element != null) {
					foreach (object node in element.ChildNodes) {
						XmlElement childElement = node as XmlElement;
						if (childElement != null && childElement.Name.Equals(ElementName_List_Entry)) {
							// Unlike arrays, unreadable list items are dropped, so later items
							// shift down.
							object value = ReadValue(childElement, type, null);
							if (value != null)
								list.Add (value);
						}
					}
				}
				if (list.Count > 0)
					return list;
				if (defaultValue != null && defaultValue.Equals("New", StringComparison.OrdinalIgnoreCase))
					return list;
				return null;
			}
			else if (memberType.FullName.StartsWith("System.Collections.Generic.Dictionary")) {
				Type keyType = memberType.GetGenericArguments()[0];
				Type valueType = memberType.GetGenericArguments()[1];
				IDictionary result = (IDictionary)Activator.CreateInstance(typeof(System.Collections.Generic.Dictionary<,>).MakeGenericType(keyType, valueType), true);
				if (element != null) {
					foreach (object node in element.ChildNodes) {
						XmlElement childElement = node as XmlElement;
						if (childElement != null && childElement.Name.Equals(ElementName_Dictionary_Entry)) {
							// A key repeated in the document keeps its first value, because
							// Contains is checked before Add.
							XmlElement keyElement = childElement[ElementName_Dictionary_Key];
							object key = ReadValue(keyElement, keyType, null);
							XmlElement valueElement = childElement[ElementName_Dictionary_Value];
							object value = ReadValue(valueElement, valueType, null);
							// An entry whose key, or whose value of a non-nullable type, is missing or
							// unreadable is skipped.
							if (key != null && (value != null || !valueType.IsValueType || Nullable.GetUnderlyingType(valueType) != null) && !result.Contains(key))
								result.Add (key, value);
						}
					}
				}
				// As with lists, an empty dictionary is returned only when the default is "New".
				if (result.Count > 0)
					return result;
				if (defaultValue != null && defaultValue.Equals("New", StringComparison.OrdinalIgnoreCase))
					return result;
				return null;
			}
			else if (memberType.IsClass) {
				RobustConfigurationContractAttribute configurationContract = null;
				foreach (object attribute in memberType.GetCustomAttributes(true)) {
					if (attribute is RobustConfigurationContractAttribute)
						configurationContract = (attribute as RobustConfigurationContractAttribute);
				}
				if (configurationContract == null) {
					throw new RobustConfigurationException("Class ("+ memberType.FullName +") must possess RobustConfigurationContract attribute");
				}
				// The contract element is looked up inside the member's element by contract name,
				// and its namespace must match the contract's or reading stops.
				XmlElement subElement = null;
				if (element != null) {
					string name = memberType.Name;
					if (!string.IsNullOrWhiteSpace(configurationContract.Name))
						name = configurationContract.Name;
					subElement = element[name];
					if (subElement != null && !subElement.NamespaceURI.Equals (configurationContract.Namespace))
						throw new RobustConfigurationException("Invalid object namespace");
				}
				// A fresh instance is always returned, so a missing element replaces the member
				// with a newly constructed object instead of keeping the old one.
				object result = Activator.CreateInstance(memberType, true);
				if (subElement != null) {
					ReadMembers (subElement, result, memberType);
				}
				return result;
			}
			else
				return null;
		}

	}
}
