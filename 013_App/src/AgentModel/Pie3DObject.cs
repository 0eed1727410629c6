/*
 * Wraps a pie-chart source in a textured scene object that can be moved and rotated, and turns
 * each parameter or slice change into a redraw or a new frame. The pie source is created lazily on
 * first use through the engine host's factory, which is given this object's callback. Each later
 * call goes through that one source until Dispose releases it.
 */
namespace AgentModel
{
    using System;
    using App.ChartHosting;
    using App.Elements2;
    using App.ModelHelper;
    using AutoCompleteUi;
    using Displays;

    internal class Pie3DObject : DynamicTextureMoveable, IDisplaySlicedChart, IDrawingElement, IDisposable
    {
        private static int ms_nextNameIndex;
        private IPieChart m_pieSource;

        /// <summary>
        /// Shared by all instances and incremented before it is read, so the first object gets
        /// index 1, the second 2, and so on.
        /// </summary>
        private static int NextNameIndex
        {
            get
            {
                return ++ms_nextNameIndex;
            }
        }

        protected override string NextObjectName
        {
            get
            {
                // For example, the first name produced is "StatusPie3D1".
                return "StatusPie3D" + NextNameIndex.ToString();
            }
        }

        public Pie3DObject(SceneDisplay apUI) : base(apUI)
        { }

        /// <summary>
        /// Builds the source only once. If the host or its factory delegate is null, the result is
        /// null and the next call tries again. The source gets On3DApply as its callback so it can
        /// request redraws of this object.
        /// </summary>
        private IPieChart EnsurePieSource()
        {
            if (m_pieSource == null)
            {
                m_pieSource = GetContext().GetEngine().GetHost()?.CreatePieSourceFunc?.Invoke(this.On3DApply);
            }
            return m_pieSource;
        }

        protected override IChartImageGenerator CreateImageGenerator(double a, double h)
        {
            return EnsurePieSource().CreateImageGenerator(a, h);
        }

        public void SetParameters(double aPosition, double aMvmtTime, double aRotation, string aBgColor, string aBorderColor, bool aDispPercent, double aHoleDiameter, double aTilt)
        {
            // SetDimensions reports whether placement or shape changed; the pie setup below can
            // also mark a change.
            bool needsRegenerate = SetDimensions(aPosition, aMvmtTime, aRotation, aTilt);

            if (EnsurePieSource().SetupPie(aBgColor, aBorderColor, aDispPercent, aHoleDiameter))
            {
                MarkTextureDirty();
                needsRegenerate = true;
            }

            // Runs whether or not anything changed; only the frame request below depends on the
            // flags.
            Rebuild(false);

            if (needsRegenerate)
            {
                GetContext().RaiseFrame();
            }
        }

        public ILegendEntry GetOrCreateSlice(int aSliceIndex)
        {
            PieSliceEntry result = EnsurePieSource().GetOrCreatePieSlice(aSliceIndex);
            // Only a visible slice triggers a redraw; a hidden slice changes nothing on screen.
            if (result.IsVisible)
            {
                RequestRedraw();
            }
            return result.Slice;
        }

        public void RemoveSlice(int aSliceIndex)
        {
            EnsurePieSource().RemovePieSlice(aSliceIndex);
            RequestRedraw();
        }

        public int SliceCount
        {
            get
            {
                return EnsurePieSource().PieSliceCount;
            }
        }

        public void Dispose()
        {
            // Clearing the field means a later EnsurePieSource call would build a fresh source.
            if (m_pieSource != null)
            {
                m_pieSource.Dispose();
                m_pieSource = null;
            }
        }

        private void On3DApply()
        {
            RequestRedraw();
        }
    }
}
