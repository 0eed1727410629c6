/*
 * Animates a view's camera from a host timer: each tick hands the camera to the active ticker and
 * invalidates the view when the ticker reports a change. The driver holds its tickers in a list
 * (one turntable ticker here) and an index that is -1 while stopped. Start needs a view host and a
 * scene with a scene manager; it selects ticker 0, lets it set up the camera and enables the
 * timer, and Stop disables the timer again. The timer may be null, in which case Start only runs
 * the setup.
 */
using System;
using App.ChartHosting;

namespace App
{
	internal class CameraTickDriver : IDisposable
	{
		private const int FramesPerSecond = 30;

		private readonly IViewHost viewHost;

		private readonly SceneDisplay scene;

		private System.Collections.Generic.List<CameraTicker> tickers;

		private bool cameraChanged;

		private ITimer timer;

		public CameraTickDriver(IViewHost viewHost, SceneDisplay scene)
		{
			this.viewHost = viewHost;
			this.scene = scene;
			tickers = new System.Collections.Generic.List<CameraTicker>
			{
				new TurntableCameraTicker(this)
			};
			timer = this.scene?.GetEngine()?.GetHost()?.CreateTimerFunc?.Invoke();
			if (timer != null)
			{
				// 33 ms is about 1000 / 30, the FramesPerSecond rate.
				timer.Interval = 33;
				timer.Tick += OnTimerTick;
			}
		}

		private int activeIndex = -1;

		private MibeRix.ViewType viewType = MibeRix.ViewType.TopDown;

		private void OnTimerTick(object sender, EventArgs e)
		{
			// An index of -1 means stopped, so ticks still queued after Stop do nothing.
			if (activeIndex == -1 || viewHost == null)
			{
				return;
			}
			try
			{
				if (tickers[activeIndex].Tick(viewHost.Camera))
				{
					cameraChanged = true;
					if (!viewHost.RapidRepaint)
					{
						viewHost.Invalidate();
					}
				}
			}
			catch
			{
				// An exception from a ticker is swallowed here, and the view is still invalidated
				// so it redraws.
				viewHost.Invalidate();
			}
		}

		public void Start()
		{
			if (viewHost == null || scene == null || scene.GetSceneManager() == null)
			{
				return;
			}
			viewType = viewHost.Type;
			cameraChanged = false;
			activeIndex = 0;
			cameraChanged = tickers[activeIndex].SetupCamera(viewHost.Camera);
			if (cameraChanged)
			{
				viewHost.Invalidate();
			}
			if (timer != null)
			{
				timer.Enabled = true;
			}
		}

		public void Stop()
		{
			if (activeIndex != -1)
			{
				activeIndex = -1;
				if (timer != null)
				{
					timer.Enabled = false;
				}
			}
		}

		public void Dispose()
		{
			if (timer != null)
			{
				timer.Dispose();
				timer = null;
			}
		}
	}
	/// <summary>
	/// Base for camera animations: SetupCamera and Tick return true when they moved the camera, and
	/// the default Tick leaves it alone.
	/// </summary>
	internal abstract class CameraTicker
	{
		private CameraTickDriver owner;

		protected CameraTickDriver GetOwner()
		{
			return owner;
		}

		public CameraTicker(CameraTickDriver owner)
		{
			this.owner = owner;
		}

		public abstract bool SetupCamera(OgreBindingInterfaces.IOgreCamera camera);

		public virtual bool Tick(OgreBindingInterfaces.IOgreCamera camera)
		{
			return false;
		}
	}
}
