/*
 * Definition of one property: name, description, display name, required and visibility flags,
 * category, parent and switch settings, and its default string.
 */
using System;
namespace GalteZa
{
	public interface IPropertyDefinition
	{
		String Name { get; }
		String Description { get; set; }
		Boolean Required { get; set; }
		String DisplayName { get; set; }
    [Obsolete("It is recommended to use GetDefaultString() and SetDefaultString() methods instead")]
    String DefaultString { get; set; }
    /// <summary>
    /// The default getter and setter take an IPropertyDefinitions context, so a default is read or
    /// written against a given set of definitions; the context-free DefaultString above is marked
    /// obsolete in their favour.
    /// </summary>
    String GetDefaultString(IPropertyDefinitions context);
    void SetDefaultString(IPropertyDefinitions context, String defaultString);
    String CategoryName { get; set; }
    String ParentPropertyName { get; set; }
    Boolean Visible { get; set; }
    String SwitchPropertyName { get; set; }
    String SwitchValues { get; set; }
  }
}
