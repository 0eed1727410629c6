/*
 * Variant of the directional arrow set whose arrows are of the second element kind and use the
 * bidirectional point material; its own static material-name fields keep its materials apart from
 * those of the base set.
 */
using App.ChartHosting;
using App.ModelHelper;

namespace App.Experimentation
{
	internal class AlternateArrowSet : DirectionalArrowSet
	{
		private static string globalMaterialName;

		private static string globalOrthoMaterialName;

		protected override ElementKind ArrowType => ElementKind.Member2;

		protected override string PointMaterialName => MaterialNames.ArrowBidirectionPointMaterial;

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

		public AlternateArrowSet(SceneDisplay scene)
			: base(scene)
		{
		}
	}
}
