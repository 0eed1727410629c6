/*
 * Orbits a perspective camera 0.5 degrees per tick about the vertical axis through the point where
 * its view ray meets the plane y = 0, turning the camera to face that point.
 */
using OgreBindingInterfaces;
using AldaLix;

namespace App.ChartHosting
{
	internal class TurntableCameraTicker : CameraTicker
	{
		private const double DegreesPerTick = 0.5;

		public TurntableCameraTicker(CameraTickDriver driver)
			: base(driver)
		{
		}

		public override bool SetupCamera(IOgreCamera camera)
		{
			return false;
		}

		public override bool Tick(IOgreCamera camera)
		{
			if (camera != null && camera.ProjectionType == OgreCameraProjection.Perspective)
			{
				Ray ray = new Ray(camera.Position, camera.Direction);
				Pair<bool, double> hit = ray.Intersects(new AldaLix.Plane(Vector3.UNIT_Y, 0.0));
				// A ray that misses the plane, such as one parallel to it, leaves the camera
				// unchanged and returns false.
				if (!hit.first)
				{
					return base.Tick(camera);
				}
				Vector3 pivot = ray.GetPoint(hit.second);
				Vector3 position = new Quaternion(new Radian(new Degree(0.5)), Vector3.UNIT_Y).ToRotationMatrix() * (camera.Position - pivot);
				position += pivot;
				camera.Position = position;
				camera.LookAt(pivot);
				return true;
			}
			return base.Tick(camera);
		}
	}
}
