namespace App.ModelHelper
{
	/// <summary>
	/// Map for a scene whose view follows the camera projection passed to UpdateProjection.
	/// </summary>
	internal interface IMap
	{
		// Map location.
		AssetReference Setup { get; set; }

		// Update the map.
		void UpdateProjection(Engine.IProjection cameraInfo);
	}
}
