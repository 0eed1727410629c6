/*
 * Ellipse shape, given as the lower-left and upper-right corners of its bounding box and owned by
 * a GraphicsGroup. It is written under the element name "Ellipse", and GraphicsGroup's reader
 * matches that same constant when it loads one. Its display node takes its graphic from the
 * display context's line style.
 */
using System;

using GalteZa;
using GalteZa.Extensions;
using Dorvetec.DorvetecEnums;
using AldaLix;
using FenroTix;
using Dorvetec.ReplicationRunner;
using sp = Dorvetec.ReplicationRunner.ScenarioParameters;

namespace Curves
{
	/// <summary>
	/// Wraps a rendering level object as an Ellipse.
	/// </summary>
	internal class EllipseShape : XK
	{
		/// <summary>
		/// GraphicsGroup.CreateReaderFromName switches on this constant, so the element names used
		/// for writing and reading stay the same.
		/// </summary>
		internal const string EllipseElementName = "Ellipse";

		/// <exclude/>
		public EllipseShape(AldaLix.Vector3 lowerLeft, AldaLix.Vector3 upperRight, Charts.GraphicsGroup owner) : base(lowerLeft, upperRight, owner)
		{
		}

		/// <exclude/>
		public override Display.IGraphicsNode CreateDisplayInstance(Display.IDisplayContext graphicsEnv, global::AgentPopulations.ChangeKind container, Display.GizmoMode callback, AldaLix.Vector3 offset)
		{
			return new EllipseDisplay(this, graphicsEnv, container, offset);
		}

		/// <exclude/>
		protected override System.String XmlElementName
		{
			get
			{
				return EllipseElementName;
			}
		}

		/// <exclude/>
		public override System.String ToString()
		{
			return Interop.StringProvider.O();
		}

		private class EllipseDisplay : XK.heb
		{
			/// <exclude/>
			public EllipseDisplay(EllipseShape shape, Display.IDisplayContext graphicsEnv, global::AgentPopulations.ChangeKind container, AldaLix.Vector3 offset)
				: base(shape, graphicsEnv, container, offset)
			{
			}

			protected override Bindings.ILineRenderer CreateGraphic(Display.IDisplayContext graphicsEnv)
			{
				// The ellipse is drawn with the context's line style rather than its own renderer.
				return graphicsEnv.GetLineStyle();
			}
		}
	}
}
