/*
 * Shows attribution for the current asset source as a strip along the bottom of a scene display.
 * The strip has text on the right and an optional icon at the right edge, both drawn into a 512×32
 * dynamic texture. The constructor builds the texture, a cloned material that uses it, and an
 * overlay panel, naming each from a shared counter. SetSource cancels any running load, clears
 * what is shown and starts LoadAttributionAsync. That method fills the text and image fields and
 * asks for the texture to be updated, and DrawTexture paints from those fields. Dispose tears down
 * the overlay, then the load, then the material and the texture, in that order.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using OgreBindingInterfaces;

namespace AutoCompleteUi
{
    internal class ViewportAttributionOverlay : IDisposable
    {
        /// <summary>
        /// Shared by all instances; each constructor takes four values from it, so the texture,
        /// material, overlay and element names of different overlays do not clash.
        /// </summary>
        private static int nextId = 1;
        private static readonly HttpClient sharedClient = new HttpClient();
        private readonly App.ChartHosting.SceneDisplay display;
        private readonly string materialName;
        /// <summary>
        /// Handle returned by the texture manager; this class only passes it back for updates and
        /// removal.
        /// </summary>
        private readonly object texture;
        /// <summary>
        /// Set in the constructor, so it always holds a task even before any source is set, and
        /// Dispose can wait on it.
        /// </summary>
        private Task loadTask;
        private bool disposed;
        /// <summary>
        /// Read by DrawTexture on each repaint, written by the loader and cleared by SetSource; the
        /// same holds for text below.
        /// </summary>
        private System.Drawing.Image image;
        private string text;
        private App.ModelHelper.AssetReference source;
        /// <summary>
        /// Replaced on each source change so every load has its own token; cancelling the old one
        /// makes a superseded load stop before it writes the text and image fields.
        /// </summary>
        private CancellationTokenSource cancellation = new CancellationTokenSource();
        private const int TextureWidth = 512;
        private const int TextureHeight = 32;
        private readonly IOgreOverlay overlay;
        private readonly IOgreOverlayElement overlayElement;

        public ViewportAttributionOverlay(App.ChartHosting.SceneDisplay display, IOgreSceneManager sceneManager)
        {
            this.display = display;
            string textureName = $"ViewportMapAttribution::{nextId++}::DynTex";
            // DrawTexture is handed over as the routine that paints this texture, so each
            // UpdateDynamicTexture call below repaints from the current text and image fields.
            this.texture = this.display.GetEngine().GetTextureManager().CreateDynamicTexture(textureName, TextureWidth, TextureHeight, new Action<System.Drawing.Bitmap>(DrawTexture));
            this.materialName = $"ViewportMapAttribution::{nextId++}::Mat";
            // Works on a clone, so setting the texture and blend options on the next lines changes
            // only this overlay's material and not the shared base material.
            this.display.GetEngine().GetMaterialManager().CreateClone(this.materialName, App.MaterialNames.UnlitUntintedTextureMaterial);
            this.display.GetEngine().GetMaterialManager().ModifyTexture(this.materialName, textureName);
            this.display.GetEngine().GetMaterialManager().ModifyNoShadowNoLightingAlphaBlend(this.materialName);
            this.overlay = this.display.GetEngine().GetOverlayManager().CreateOverlay($"ViewportMapAttribution::{nextId++}::Overlay");
            this.overlayElement = this.display.GetEngine().GetOverlayManager().CreateOverlayElement("Panel", $"ViewportMapAttribution::{nextId++}::OverlayElement");
            this.overlayElement.MaterialName = this.materialName;
            // Position and size are fractions of the viewport: starting at 0.9375 with height
            // 0.0625, the panel fills exactly the bottom sixteenth at full width, and 16:1 matches
            // the 512×32 texture.
            this.overlayElement.SetPosition(0, 0.9375);
            this.overlayElement.SetDimensions(1, 0.0625);
            this.overlay.Add2D(this.overlayElement);
            // The source is still null here, so this returns at once; it only gives loadTask a
            // finished task.
            this.loadTask = LoadAttributionAsync(this.cancellation.Token);
        }

        private static HttpClient Client => sharedClient;

        /// <summary>
        /// Runs synchronously up to its first await, so a non-blank secondary text is shown before
        /// SetSource returns. Otherwise a placeholder naming the tertiary text is shown, then
        /// replaced by the JSON property named by the quaternary text, fetched from the tertiary
        /// text. The image comes from the quinary text, and a cancellation check follows each
        /// await.
        /// </summary>
        private async Task LoadAttributionAsync(CancellationToken cancellationToken)
        {
            // A null source has nothing to load; SetSource has already cleared the fields.
            if (this.source == null)
            {
                return;
            }

            // The catches at the end swallow cancellation thrown by GetAsync and anything else
            // that escapes the inner handlers, so loadTask never faults.
            try
            {
                if (!string.IsNullOrWhiteSpace(this.source.GetSecondaryText()))
                {
                    this.text = this.source.GetSecondaryText();
                    this.display.GetEngine().GetTextureManager().UpdateDynamicTexture(this.texture);
                    this.display.RaiseFrame();
                }
                else if (this.source.GetTertiaryText() != null)
                {
                    // Stays on screen if the request or parse fails or if the property is missing.
                    this.text = $"See '{this.source.GetTertiaryText()}' for attribution information";
                    this.display.GetEngine().GetTextureManager().UpdateDynamicTexture(this.texture);
                    this.display.RaiseFrame();
                    using (System.Net.Http.HttpResponseMessage response = await Client.GetAsync(this.source.GetTertiaryText(), cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }
                        try
                        {
                            string json = await response.Content.ReadAsStringAsync();
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }
                            // Only a top-level property is read; a missing one leaves the
                            // placeholder, and a body that is not a JSON object throws and is
                            // logged below.
                            string attribution = Newtonsoft.Json.Linq.JObject.Parse(json)[this.source.GetQuaternaryText()]?.ToString();
                            if (attribution != null)
                            {
                                this.text = attribution;
                                this.display.GetEngine().GetTextureManager().UpdateDynamicTexture(this.texture);
                                this.display.RaiseFrame();
                            }
                        }
                        catch (Exception err)
                        {
                            Trace.TraceError("Problem getting attribution text. Message: " + err.Message + ". Stack trace: " + err.StackTrace);
                        }
                    }
                }

                // Runs after the text branch and independently of it, so a source may yield text,
                // an image, both or neither.
                if (this.source.GetQuinaryText() != null)
                {
                    using (System.Net.Http.HttpResponseMessage response = await Client.GetAsync(this.source.GetQuinaryText(), cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }
                        try
                        {
                            byte[] bytes = await response.Content.ReadAsByteArrayAsync();
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }
                            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes))
                            {
                                // System.Drawing is used only on Windows here; on other platforms
                                // the bytes are downloaded but not used.
                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                {
                                    System.Drawing.Image loadedImage;
                                    using (System.Drawing.Image decoded = System.Drawing.Image.FromStream((System.IO.Stream)stream))
                                    {
                                        // Copying into a new Bitmap lets the decoded image and the
                                        // stream be disposed, since an image made by FromStream
                                        // needs its stream to stay open.
                                        loadedImage = new System.Drawing.Bitmap(decoded);
                                    }
                                    this.image = loadedImage;
                                    this.display.GetEngine().GetTextureManager().UpdateDynamicTexture(this.texture);
                                    this.display.RaiseFrame();
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            // A failed read or decode drops any image; no repaint is requested
                            // here, so the icon disappears at the next repaint.
                            this.image = null;
                            Trace.TraceError("Problem getting attribution image. Message: " + err.Message + ". Stack trace: " + err.StackTrace);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch
            {
            }
        }

        /// <summary>
        /// Paints the whole 512×32 texture: the image is scaled into the rightmost 32×32 square,
        /// and the text is aligned to the bottom right in the width that remains. On other
        /// platforms the bitmap is left untouched.
        /// </summary>
        private void DrawTexture(System.Drawing.Bitmap bitmap)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return;
            }
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.FillRectangle(System.Drawing.Brushes.Transparent, new System.Drawing.Rectangle(0, 0, TextureWidth, TextureHeight));
                System.Drawing.RectangleF textBounds = new System.Drawing.RectangleF(0, 0, 512, 32);
                if (this.image != null)
                {
                    int width = 1;
                    int height = 1;
                    // Fits the image in a 32×32 square and keeps its aspect. A 200×100 image gives
                    // aspect 0.5, width 32 and height 16, drawn at (480, 8); a 50×100 image gives
                    // height 32 and width 16, drawn at (488, 0). Square images take the else
                    // branch and fill the full 32×32.
                    double aspect = (double)this.image.Height / this.image.Width;
                    if (this.image.Width > this.image.Height)
                    {
                        width = TextureHeight;
                        height = (int)(width * aspect);
                    }
                    else
                    {
                        height = TextureHeight;
                        width = (int)(height * (1 / aspect));
                    }

                    int offsetX = (int)((TextureHeight - width) / 2d);
                    int offsetY = (int)((TextureHeight - height) / 2d);
                    g.DrawImage(this.image, new System.Drawing.Rectangle(480 + offsetX, offsetY, width, height));
                    // Narrows the text area to 480, so the text ends left of the icon.
                    textBounds.Width -= 32;
                }

                if (this.text != null)
                {
                    System.Drawing.StringFormat format = System.Drawing.StringFormat.GenericDefault;
                    // Far alignment on both axes puts the text at the bottom right, next to the
                    // icon; word trimming cuts text that does not fit at a word boundary.
                    format.Alignment = System.Drawing.StringAlignment.Far;
                    format.LineAlignment = System.Drawing.StringAlignment.Far;
                    format.Trimming = System.Drawing.StringTrimming.Word;
                    int fontSize = 9;
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    using (System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath())
                    {
                        // Style 1 is bold; because the text goes through a path rather than a
                        // Font, the size is in drawing units.
                        path.AddString(this.text, System.Drawing.FontFamily.GenericSansSerif, 1, fontSize, textBounds, format);
                        using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black, 2))
                        {
                            // The 2-pixel black outline is drawn first and the white fill then
                            // covers its inner half, which leaves a dark rim that keeps the text
                            // readable over light and dark scenes.
                            g.DrawPath(pen, path);
                        }

                        g.FillPath(System.Drawing.Brushes.White, path);
                    }
                }
            }
        }

        public void Show()
        {
            this.overlay.Show();
        }

        public void Hide()
        {
            this.overlay.Hide();
        }

        /// <summary>
        /// A source equal to the current one by == keeps the running load and what is shown.
        /// Otherwise the old token is cancelled before a new one is made. The texture is repainted
        /// blank only if something was shown.
        /// </summary>
        public void SetSource(App.ModelHelper.AssetReference source)
        {
            if (this.source == source)
            {
                return;
            }

            this.source = source;
            this.cancellation.Cancel();
            this.cancellation.Dispose();
            this.cancellation = new CancellationTokenSource();
            if (this.text != null || this.image != null)
            {
                this.text = null;
                this.image = null;
                this.display.GetEngine().GetTextureManager().UpdateDynamicTexture(this.texture);
                this.display.RaiseFrame();
            }

            // Setting null ends here as well: the new load returns at once and the overlay stays
            // empty.
            this.loadTask = LoadAttributionAsync(this.cancellation.Token);
        }

        /// <summary>
        /// A second call returns at once. The element is detached before the element and the
        /// overlay are disposed, and the load is cancelled before the material and the texture are
        /// removed.
        /// </summary>
        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            this.overlay.Hide();
            this.overlay.Remove2D(this.overlayElement);
            ((IDisposable)this.overlayElement).Dispose();
            ((IDisposable)this.overlay).Dispose();
            this.cancellation.Cancel();
            this.cancellation.Dispose();
            // Without a synchronization context the load task is waited on after cancellation and
            // before the texture is removed, so the loader cannot update a removed texture. With a
            // context the loader resumes here and sees cancellation first. The loader swallows all
            // exceptions, so this wait does not throw from them.
            if (SynchronizationContext.Current == null)
            {
                this.loadTask.Wait();
            }
            // The material, which was set to use this texture, is removed before the texture
            // itself.
            this.display.GetEngine().GetMaterialManager().RemoveMaterial(this.materialName);
            this.display.GetEngine().GetTextureManager().RemoveTexture(this.texture);
        }
    }
}
