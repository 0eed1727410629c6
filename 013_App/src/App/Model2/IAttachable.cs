namespace App.Model2
{
	/// <summary>
	/// Attachment state of an object, plus the owner it attaches to.
	/// </summary>
	internal interface IAttachable
	{
		// Returns true if this is attachment to an owner.
		bool IsAttached { get; }

		// The object to which this should be attached.
		App.Facility.AttachedObjectType AttachedObject { get; set; }
	}
}
