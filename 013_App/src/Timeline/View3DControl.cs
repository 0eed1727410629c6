using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App.ChartHosting;
using App.Drawing;
using App.ListViews;
using App.Model2;
using AutoCompleteUi;
using OgreBindingInterfaces;

namespace Timeline
{
	/// <summary>
	/// The control a 3D view is drawn in: it hosts the camera viewport (the render window is made on
	/// the control's handle), paints by rendering a frame, and hands the mouse, keyboard, drag and
	/// resize events of the control to the viewport.
	/// </summary>
	internal class View3DControl : UserControl, IRenderWindowHost
	{
		/// <summary>
		/// The main window, set once when it is made.
		/// </summary>
		public static Form HostForm;

		private readonly CameraViewport viewport;
		private bool autoRepaint;

		public View3DControl()
		{
			// The render window draws the whole client area, so the control paints no background.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Opaque, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
			viewport = new CameraViewport(this);
		}

		/// <summary>
		/// The camera viewport shown in this control.
		/// </summary>
		public CameraViewport ViewportWidth()
		{
			return viewport;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			viewport.TryRenderFrame();
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			viewport.HandleResize();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			viewport.HandleMouseDown(e.X, e.Y, ToButtonState(e.Button), (ColumnFlags)ModifierKeys);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			viewport.HandleMouseMove(e.X, e.Y, ToButtonState(e.Button), (ColumnFlags)ModifierKeys);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			viewport.HandleMouseUp(e.X, e.Y, ToButtonState(e.Button), (ColumnFlags)ModifierKeys);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			viewport.HandleMouseWheel(e.X, e.Y, e.Delta, Enabled, (ColumnFlags)ModifierKeys);
		}

		/// <summary>
		/// The arrow keys move the camera, so they reach OnKeyDown instead of moving the focus.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			viewport.HandleKey((ColumnFlags)e.KeyCode, (ColumnFlags)e.Modifiers);
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			base.OnDragEnter(e);
			ToggleState? accepted = viewport.HandleDragEnter(e.X, e.Y, type => e.Data.GetData(type));
			e.Effect = accepted == ToggleState.On ? DragDropEffects.Copy : DragDropEffects.None;
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);
			ToggleState? accepted = viewport.HandleDragOver(e.X, e.Y);
			e.Effect = accepted == ToggleState.On ? DragDropEffects.Copy : DragDropEffects.None;
		}

		protected override void OnDragLeave(EventArgs e)
		{
			base.OnDragLeave(e);
			viewport.HandleDragLeave();
		}

		protected override void OnDragDrop(DragEventArgs e)
		{
			base.OnDragDrop(e);
			viewport.HandleDrop(e.X, e.Y);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				StopAutoRepaint();
				viewport.Dispose();
			}
			base.Dispose(disposing);
		}

		private static MouseButtonState ToButtonState(MouseButtons buttons)
		{
			MouseButtonState state = MouseButtonState.None;
			if ((buttons & MouseButtons.Left) != 0)
			{
				state |= MouseButtonState.Left;
			}
			if ((buttons & MouseButtons.Right) != 0)
			{
				state |= MouseButtonState.Right;
			}
			if ((buttons & MouseButtons.Middle) != 0)
			{
				state |= MouseButtonState.Middle;
			}
			return state;
		}

		private void OnApplicationIdle(object sender, EventArgs e)
		{
			Invalidate();
		}

		#region IRenderWindowHost

		public void Redraw()
		{
			Invalidate();
		}

		/// <summary>
		/// Paints at once instead of at the next paint message.
		/// </summary>
		public void ForceRedraw()
		{
			Invalidate();
			Update();
		}

		public void ShowWindow()
		{
			Focus();
		}

		/// <summary>
		/// A cross while a drawing operation runs, the default arrow otherwise.
		/// </summary>
		public void UpdateCursor(DrawingViewBase.DrawState kind)
		{
			Cursor = kind == DrawingViewBase.DrawState.Idle ? Cursors.Default : Cursors.Cross;
		}

		int IRenderWindowHost.ViewportWidth
		{
			get { return ClientSize.Width; }
		}

		int IRenderWindowHost.ViewportHeight
		{
			get { return ClientSize.Height; }
		}

		public void SetSize(int width, int height)
		{
			ClientSize = new Size(width, height);
		}

		/// <summary>
		/// True while the control stands in a designer: the viewport then renders no frame and
		/// keeps no camera state (its callers skip both while this is true).
		/// </summary>
		public bool IsVisible
		{
			get { return DesignMode; }
		}

		/// <summary>
		/// True while the window holding the control is the active one.
		/// </summary>
		public bool IsActive
		{
			get
			{
				Form form = FindForm();
				return form != null && ReferenceEquals(Form.ActiveForm, form);
			}
		}

		/// <summary>
		/// Repaints each time the application goes idle, until StopAutoRepaint.
		/// </summary>
		public void StartAutoRepaint()
		{
			if (!autoRepaint)
			{
				autoRepaint = true;
				Application.Idle += OnApplicationIdle;
			}
		}

		public void StopAutoRepaint()
		{
			if (autoRepaint)
			{
				autoRepaint = false;
				Application.Idle -= OnApplicationIdle;
			}
		}

		public Point ClientToScreen(Point point)
		{
			return PointToScreen(point);
		}

		public Point ControlMousePosition
		{
			get { return MousePosition; }
		}

		public Point CursorPosition
		{
			get { return Cursor.Position; }
		}

		public MouseButtonState ControlMouseButtons
		{
			get { return ToButtonState(MouseButtons); }
		}

		public bool IsKeyLocked(ColumnFlags key)
		{
			return Control.IsKeyLocked((Keys)key);
		}

		/// <summary>
		/// Shows the items as a menu at the point (in client coordinates): picking one hands its
		/// value to the first action; closing the menu without a pick calls the second.
		/// </summary>
		public void PromptForSelection(Point p, Action<object> selectionChanged, Action doubleClicked, IList<ListItem> includeHandling)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			bool picked = false;
			foreach (ListItem item in includeHandling)
			{
				object value = item.Value;
				menu.Items.Add(item.Text, item.Image, (sender, args) =>
				{
					picked = true;
					selectionChanged?.Invoke(value);
				});
			}
			menu.Closed += (sender, args) =>
			{
				// A pick closes the menu before its click is raised, so the cancel waits for the
				// queued click to run first.
				BeginInvoke(new Action(() =>
				{
					if (!picked)
					{
						doubleClicked?.Invoke();
					}
					menu.Dispose();
				}));
			};
			menu.Show(this, p);
		}

		public IPreciseTimer CreatePreciseTimer(double periodMs)
		{
			return new FormsTimer(periodMs);
		}

		/// <summary>
		/// None: the engine makes the render window on the control's handle.
		/// </summary>
		public Func<IOgreRenderWindow> CreateRenderWindowFunc
		{
			get { return null; }
		}

		#endregion

		/// <summary>
		/// A timer that ticks on the control's thread, so the viewport can render in its handler.
		/// </summary>
		private sealed class FormsTimer : IPreciseTimer
		{
			private readonly Timer timer;

			public event EventHandler Elapsed;

			public FormsTimer(double periodMs)
			{
				timer = new Timer();
				timer.Interval = Math.Max(1, (int)Math.Round(periodMs));
				timer.Tick += (sender, args) => Elapsed?.Invoke(this, EventArgs.Empty);
			}

			public void Start()
			{
				timer.Start();
			}

			public void Stop()
			{
				timer.Stop();
			}

			public void Dispose()
			{
				timer.Dispose();
			}
		}
	}
}
