/*
 * View settings and camera control for a scene display: orientation, visibility toggles for each
 * element kind, background colour, named and animated views, and thumbnails. It also opens a
 * disposable controller session that watches drawing elements.
 */
using System.Drawing;
using App.ModelHelper;
using EvlaRex;

namespace Commands
{
	internal interface IDisplayOptions
	{
		// Orientation.
		DisplayOrientation Orientation { get; set; }

		// Elements.
		bool Axis { get; set; }
		/// <summary>
		/// Each flag from here to SSAO shows or hides one kind of element in the view.
		/// </summary>
		bool Grid { get; set; }
		bool Labels { get; set; }
		bool LinkLabels { get; set; }
		bool NodeLabels { get; set; }
		bool DynamicLabels { get; set; }
		bool Breakpoints { get; set; }
		bool SizeHint { get; set; }
		bool DirectionHint { get; set; }
		bool PolylineArrows { get; set; }
		bool Nodes { get; set; }
		bool Queues { get; set; }
		bool Links { get; set; }
		bool StatusObjects { get; set; }
		bool Buttons { get; set; }
		bool Shadows { get; set; }
		bool SSAO { get; set; }

		// Background.
		Color BackgroundColor { get; set; }

		// Set for rapid repaint.
		void SetForRapidRepaint(bool state);
		void ViewAll();
		void ViewRotate();
		string CameraState { get; set; }
		CameraSettings CurrentCameraSetup { get; }
		void SetView(string name, CameraSettings lookup, bool animate);
		/// <summary>
		/// Extended overload that adds an animation duration and a callback to run when the move
		/// completes.
		/// </summary>
		void SetView(string name, CameraSettings lookup, bool animate, System.TimeSpan animationDuration, System.Action onComplete);
		void SetDefaultView(DisplayOrientation view);
		/// <summary>
		/// Renders a thumbnail for a given camera setup, which need not be the current one.
		/// </summary>
		Image ThumbnailFor(CameraSettings view);

		// Go and look at the specified location.
		void MoveCameraTo(IDrawingElement element);

		// Enter controller mode.
		IControllerSession EnterControllerMode();

		// Status of what's going on.
		string StatusMessage { get; }
		void ToggleHelp();
		void NotifyGridUnitsUpdated();
	}
}
