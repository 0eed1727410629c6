/*
 * Configures a billboard set for flow arrows: point billboards drawn with the arrow-direction
 * material, the rotate-by-colour shader programs, visibility flag 512 and a render queue two above
 * the main one. The material names are kept in static fields shared by every instance of this
 * class, and object IDs come from one static counter. Each added point becomes an ArrowSegment of
 * the kind given by ArrowType.
 */
using App.Experimentation;
using App.ModelHelper;
using AldaLix;

namespace App.ChartHosting
{
	internal class DirectionalArrowSet : BillboardManagerBase
	{
		private static int nextObjectId = 0;

		private static string globalMaterialName = null;

		private static string globalOrthoMaterialName = null;

		protected override string BaseMaterialName => "DirectionalArrowSet::";

		/// <summary>
		/// Each read returns the counter and then advances it, so IDs run 0, 1, 2 across all
		/// instances.
		/// </summary>
		protected override int NextObjectID => nextObjectId++;

		protected override int SizeCore => 16;

		protected override string PointMaterialName => MaterialNames.ArrowDirectionPointMaterial;

		protected override uint VisibilityFlags => 512u;

		protected override string GlobalMaterialName
		{
			get
			{
				return globalMaterialName;
			}
			set
			{
				globalMaterialName = value;
			}
		}

		protected override string GlobalOrthoMaterialName
		{
			get
			{
				return globalOrthoMaterialName;
			}
			set
			{
				globalOrthoMaterialName = value;
			}
		}

		protected override string PerspectiveVertexProgram => "Dorvetec/VS/RotatePointByColorOffsetSphere";

		protected override string OrthoVertexProgram => "Dorvetec/VS/RotatePointByColorOffsetUp";

		protected override string FragmentProgram => "Dorvetec/PS/RotatePointByColor";

		/// <summary>
		/// Subclasses override this to change the kind given to every arrow that CreateDisplayable
		/// builds.
		/// </summary>
		protected virtual ElementKind ArrowType => ElementKind.Member1;

		protected override byte RenderQueueGroup => (byte)(host.GetEngine().GetRenderQueueIds().RENDER_QUEUE_MAIN + 2);

		public DirectionalArrowSet(SceneDisplay scene)
			: base(scene)
		{
		}

		public bool ScaledSize()
		{
			if (UsesVertexPrograms())
			{
				return UsesFragmentPrograms();
			}
			return false;
		}

		/// <summary>
		/// The polyline draws its arrows through this set only when the programs are in use (see
		/// <see cref="ScaledSize"/>); otherwise it falls back to the label layer.
		/// </summary>
		public bool IsEnabled() => ScaledSize();

		/// <summary>Adds an arrow at the position (the polyline's dragger).</summary>
		public DisplayItem CreateSegment(Vector3 position) => AddDisplayable(position);

		protected override DisplayItem CreateDisplayable(Vector3 position)
		{
			return new ArrowSegment(this, position, ArrowType);
		}
	}
}
