using App.Drawing;
using App.Facility;
using Displays;
using AldaLix;

namespace App.Model2
{
	/// <summary>
	/// Creates an attached displayable for an owner at a position relative to it.
	/// </summary>
	internal interface IAttachmentFactory
	{
		// Create an instance of a displayable attached version of the specified
		// simple model displayable.
		IDisplayContainer CreateAttachedVersion(ObjectHost entityLinearPath, AttachedObjectType owner, Vector3 specifiedRelativePosition);
	}
}
