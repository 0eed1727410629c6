/*
 * Lets callers attach one arbitrary object to an implementer and read it back.
 */
namespace App.ModelHelper
{
	internal interface ICustomDataHolder 
	{
		object CustomData { get; set; }
	}
}
