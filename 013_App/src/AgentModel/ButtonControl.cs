/*
 * Renders a clickable button as a dynamic texture: the label, text height and a four-value visual
 * state live on the control, and an inner image generator reads them back whenever the texture is
 * redrawn. Mouse events move the state between idle, hover and pressed variants, and each real
 * change marks the texture dirty and requests a new frame. Pressing the mouse raises Clicked at
 * once, without waiting for the release. While clicking is disabled, mouse events are ignored and
 * the button draws in its default colors whatever its stored state.
 */
namespace AgentModel
{
    using App.ChartHosting;
    using App.Elements2;
    using App.ModelHelper;
    using AutoCompleteUi;
    using Displays;
    using System;
    using System.Drawing;
    using Ray = AldaLix.Ray;

    /// <summary>
    /// A graphic button
    /// </summary>
    class ButtonControl : DynamicTextureMoveable, IDisplayClickable, IDrawingElement, SceneDisplay.IMouseTarget
    {
        
        string label;
        bool clickingEnabled;
        ButtonState state;
        double textHeight;
        /// <summary>
        /// Shared across every ButtonControl and advanced by each read of NextObjectName, so
        /// successive names come out as Button1, Button2 and so on.
        /// </summary>
        static int buttonCount = 0;

        /// <summary>
        /// Pressed and hover combine into four states so that releasing the mouse can return to
        /// Hover or to Idle, depending on whether the pointer is still over the button.
        /// </summary>
        protected enum ButtonState
        {
            Idle,
            Pressed,
            Hover,
            PressedHover
        }

        protected override string NextObjectName { get { return "Button" + (++buttonCount).ToString(); } }

        protected override uint AdditionalQueryFlags() { return 32; }

        public ButtonControl(SceneDisplay display) : base(display) { }

        protected override uint VisibilityFlags
        {
            get { return 64; }
        }

        protected override IChartImageGenerator CreateImageGenerator(double Width, double Height)
        {
            return new ButtonImageGenerator(this, Width, Height);
        }


        protected string GetLabel() { return label; }


        protected double HasMeshInfo() { return textHeight; }

        /// <summary>
        /// Rebuild runs on every call, but a frame is requested only when SetDimensions reports a
        /// change or the label or text height differs from the stored one; only the text change
        /// marks the texture dirty here.
        /// </summary>
        public void SetParameters(double X, double Y, double Z, string Text, double Height) 
        {
            bool changed = SetDimensions(X, Y, Z, 0);
            if (label != Text  ||  textHeight != Height)
            {
                label = Text;
                textHeight = Height;
                MarkTextureDirty();
                changed = true;
            }
            Rebuild(false);

            if (changed) GetContext().RaiseFrame();
        }

        public void EnableClicking(bool Enable) 
        {
            clickingEnabled = Enable;
        }

        public event Action<IDisplayClickable> Clicked;

        protected ButtonState GetVisualState() { return state; }

        /// <summary>
        /// Comparing first means repeated events that leave the state the same cause no texture
        /// redraw or frame request.
        /// </summary>
        protected void SetVisualState(ButtonState value)
        {
            if (state != value)
            {
                state = value;
                MarkTextureDirty();
                GetContext().RaiseFrame();
            }
        }

        #region IDisplayClickable Members

        public void OnMouseOver(Ray r)
        {
            if (clickingEnabled == false) return;
            if (GetVisualState() == ButtonState.Pressed) SetVisualState(ButtonState.PressedHover);
            else if (GetVisualState() == ButtonState.Idle) SetVisualState(ButtonState.Hover);
        }

        public void OnMouseLeave(Ray r)
        {
            if (clickingEnabled == false) return;
            if (GetVisualState() == ButtonState.PressedHover) SetVisualState(ButtonState.Pressed);
            else if (GetVisualState() == ButtonState.Hover) SetVisualState(ButtonState.Idle);
        }

        /// <summary>
        /// Returns true to report the press as handled, and fires Clicked on every accepted press,
        /// even if the state was already Pressed; OnMouseUp, by contrast, always returns false.
        /// </summary>
        public bool OnMouseDown(Ray r)
        {
            if (clickingEnabled == false) return false;
            if (GetVisualState() == ButtonState.Idle) SetVisualState(ButtonState.Pressed);
            else if (GetVisualState() == ButtonState.Hover) SetVisualState(ButtonState.PressedHover);

            if (Clicked != null) Clicked(this);
            return true;
        }

        public bool OnMouseUp(Ray r)
        {
            if (clickingEnabled == false) return false;
            if (GetVisualState() == ButtonState.Pressed) SetVisualState(ButtonState.Idle);
            else if (GetVisualState() == ButtonState.PressedHover) SetVisualState(ButtonState.Hover);
            return false;
        }

        #endregion

        class ButtonImageGenerator : IChartImageGenerator, IDisposable // Button rendering
        {
            double wid, hgt;
            ButtonControl owner;
            public ButtonImageGenerator(ButtonControl owner_, double wid_, double hgt_)
            {
                wid = wid_; hgt = hgt_;
                owner = owner_;
            }

            #region IChartImageGenerator Members

            /// <summary>
            /// The pixel density argument is ignored; the size is always the width and height given
            /// at construction.
            /// </summary>
            public SizeF ImageSize(double pixelsPerMeter)
            {
                return new SizeF((float)wid, (float)hgt);
            }

            /// <summary>
            /// Rounds half up for positive values, e.g. 2.5 gives 3 and 2.4 gives 2; negative
            /// values round toward zero after the shift, so -0.7 gives 0.
            /// </summary>
            int Round(double value) { return (int)(value + 0.5); }

            public void DrawToBitmap(Bitmap bmp, RectangleF destRect, double scaleX, double scaleY, double textScale)
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.ScaleTransform((float)scaleX, (float)scaleY);

                    // draw a rectangle
                    Rectangle r = new Rectangle((int)destRect.X, (int)destRect.Y, (int)destRect.Width, (int)destRect.Height);
                    Color c = Color.FromArgb(217, 230, 244), edge = Color.FromArgb(171, 186, 208);
                    // Without clicking enabled the default fill and edge colors stay, so a
                    // disabled button never shows hover or press feedback.
                    if (owner.clickingEnabled)
                    {
                        switch (owner.GetVisualState())
                        {
                            case ButtonState.Pressed:
                            case ButtonState.PressedHover:
                                c = Color.FromArgb(255, 228, 138); edge = Color.FromArgb(217, 160, 79);
                                break;
                            case ButtonState.Hover:
                                c = Color.FromArgb(249, 234, 167); edge = Color.FromArgb(252, 250, 224);
                                break;
                        }
                    }
                    using (SolidBrush b1 = new SolidBrush(c))
                    {
                        g.FillRectangle(b1, r);
                    }
                    using (Pen p1 = new Pen(edge))
                    {
                        g.DrawRectangle(p1, r);
                    }

                    using (Font f = new Font(FontFamily.GenericSansSerif, 10))
                    {
                        // A positive text height multiplies the caller's text scale, while zero or
                        // a negative height leaves it unchanged; e.g. textScale 1.5 with height 2
                        // becomes 3.
                        if (owner.HasMeshInfo() > 0) textScale *= owner.HasMeshInfo();
                        g.ScaleTransform((float)textScale, (float)textScale);
                        // Width and height are divided by the text scale because the transform
                        // above multiplies them back; a 300-wide rectangle at scale 3 becomes 100
                        // and still spans 300 after scaling.
                        Rectangle Redge = new Rectangle(Round(destRect.Left),
                            Round(destRect.Top), Round(destRect.Width * 1 / textScale),
                            Round(destRect.Height * 1 / textScale));
                        StringFormat format = new StringFormat();
                        format.Alignment = StringAlignment.Center;
                        format.LineAlignment = StringAlignment.Center;
                        try
                        {
                            g.DrawString(owner.GetLabel(), f, Brushes.Black,
                                new RectangleF(Redge.Left, Redge.Top, Redge.Width, Redge.Height), format);
                        }
                        catch { }
                    }
                }
            }

            public void Dispose() { }

            #endregion
        }
    }
}
