using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Commands;

namespace App.Views
{
	/// <summary>
	/// A one-line bar docked above a view that shows the current notification: an optional image,
	/// the text and an optional close button. Clicking the text runs the notification's action for
	/// its receiver; closing hides the bar and tells the handlers given to ObjectSelectedChanged
	/// which receiver's notification was closed. SendNotification flashes the bar to draw the eye.
	/// </summary>
	internal class NotificationBar : Control
	{
		private const int CloseButtonSize = 16;

		private const int Gap = 4;

		private bool showCloseButton = true;

		private ImageList images;

		private int imageIndex = -1;

		private NotificationKind kind;

		private Color highlightColor = SystemColors.Highlight;

		private Action<object> objectSelectedChanged;

		private Timer flashTimer;

		private int flashTicksLeft;

		private bool flashOn;

		private bool closeButtonHot;

		public NotificationBar()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		/// <summary>
		/// Whether SendNotification flashes the bar.
		/// </summary>
		[DefaultValue(true)]
		public bool Animate { get; set; } = true;

		[DefaultValue(true)]
		public bool ShowCloseButton
		{
			get => showCloseButton;
			set
			{
				showCloseButton = value;
				Invalidate();
			}
		}

		[DefaultValue(null)]
		public ImageList Images
		{
			get => images;
			set
			{
				images = value;
				Invalidate();
			}
		}

		[DefaultValue(-1)]
		public int ImageIndex
		{
			get => imageIndex;
			set
			{
				imageIndex = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The menu shown when the bar is clicked with the right button.
		/// </summary>
		[DefaultValue(null)]
		public ContextMenuStrip OptionsMenu { get; set; }

		/// <summary>
		/// The kind of the notification shown.
		/// </summary>
		public NotificationKind Kind
		{
			get => kind;
			set
			{
				kind = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The kind of the notification shown, as the notification list sets it.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public NotificationKind StatusType
		{
			get => Kind;
			set => Kind = value;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsErrorMessage { get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool FlagVisible { get; set; }

		/// <summary>
		/// Run with the receiver when the notification's text is clicked.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Action<object> Action { get; set; }

		/// <summary>
		/// The object the notification shown belongs to.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object Receiver { get; set; }

		public bool HRv
		{
			get => ShowCloseButton;
			set => ShowCloseButton = value;
		}

		public int HRU
		{
			get => ImageIndex;
			set => ImageIndex = value;
		}

		public ContextMenuStrip HRT
		{
			get => OptionsMenu;
			set => OptionsMenu = value;
		}

		public bool HRV
		{
			get => Animate;
			set => Animate = value;
		}

		public NotificationKind HRW
		{
			get => Kind;
			set => Kind = value;
		}

		public ImageList HRt
		{
			get => Images;
			set => Images = value;
		}

		public override string Text
		{
			get => base.Text;
			set
			{
				base.Text = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Adds a handler that is told the receiver whose notification the user closed.
		/// </summary>
		public void ObjectSelectedChanged(Action<object> handler)
		{
			objectSelectedChanged += handler;
		}

		/// <summary>
		/// Takes the skin's colours: the text colour, the colours of the information, question,
		/// warning and critical notices, and the highlight colour the bar flashes in.
		/// </summary>
		public void SetColors(Color text, Color information, Color question, Color warning, Color critical, Color highlight)
		{
			ForeColor = text;
			highlightColor = highlight;
			Invalidate();
		}

		/// <summary>
		/// Flashes the bar the given number of times, switching every interval milliseconds.
		/// </summary>
		public void SendNotification(int interval, int count)
		{
			if (!Animate || interval <= 0 || count <= 0)
			{
				return;
			}

			if (flashTimer == null)
			{
				flashTimer = new Timer();
				flashTimer.Tick += OnFlashTick;
			}

			flashTimer.Stop();
			flashTimer.Interval = interval;
			flashTicksLeft = count * 2;
			flashOn = true;
			Invalidate();
			flashTimer.Start();
		}

		private void OnFlashTick(object sender, EventArgs e)
		{
			flashTicksLeft--;
			flashOn = flashTicksLeft > 0 && !flashOn;
			if (flashTicksLeft <= 0)
			{
				flashTimer.Stop();
			}

			Invalidate();
		}

		private Rectangle CloseButtonBounds => new Rectangle(ClientSize.Width - CloseButtonSize - Gap, (ClientSize.Height - CloseButtonSize) / 2, CloseButtonSize, CloseButtonSize);

		private Image CurrentImage => images != null && imageIndex >= 0 && imageIndex < images.Images.Count ? images.Images[imageIndex] : null;

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(flashOn ? highlightColor : BackColor);

			int left = Gap;
			Image image = CurrentImage;
			if (image != null)
			{
				e.Graphics.DrawImage(image, left, (ClientSize.Height - image.Height) / 2, image.Width, image.Height);
				left += image.Width + Gap;
			}

			int right = showCloseButton ? CloseButtonBounds.Left - Gap : ClientSize.Width - Gap;
			Rectangle textBounds = new Rectangle(left, 0, Math.Max(0, right - left), ClientSize.Height);
			TextRenderer.DrawText(e.Graphics, Text, Font, textBounds, ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);

			if (showCloseButton)
			{
				Rectangle close = CloseButtonBounds;
				if (closeButtonHot)
				{
					using (var brush = new SolidBrush(ControlPaint.Dark(BackColor)))
					{
						e.Graphics.FillRectangle(brush, close);
					}
				}

				using (var pen = new Pen(ForeColor, 1.5f))
				{
					close.Inflate(-4, -4);
					e.Graphics.DrawLine(pen, close.Left, close.Top, close.Right, close.Bottom);
					e.Graphics.DrawLine(pen, close.Left, close.Bottom, close.Right, close.Top);
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			bool hot = showCloseButton && CloseButtonBounds.Contains(e.Location);
			if (hot != closeButtonHot)
			{
				closeButtonHot = hot;
				Invalidate();
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			if (closeButtonHot)
			{
				closeButtonHot = false;
				Invalidate();
			}
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			if (e.Button == MouseButtons.Right)
			{
				OptionsMenu?.Show(this, e.Location);
				return;
			}

			if (e.Button != MouseButtons.Left)
			{
				return;
			}

			if (showCloseButton && CloseButtonBounds.Contains(e.Location))
			{
				Visible = false;
				objectSelectedChanged?.Invoke(Receiver);
				return;
			}

			Action?.Invoke(Receiver);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && flashTimer != null)
			{
				flashTimer.Dispose();
				flashTimer = null;
			}

			base.Dispose(disposing);
		}
	}
}
