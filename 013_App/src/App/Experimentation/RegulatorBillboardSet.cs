/*
 * Node billboard layer that changes only its material prefix and point material, and inherits all
 * picking, ID and rendering behaviour from NodeBillboardSet.
 */
using AldaLix;
using OgreBindingInterfaces;
using App.ChartHosting;

namespace App.Experimentation
{
    class RegulatorBillboardSet : NodeBillboardSet
    {
        protected override string BaseMaterialName
        {
            get { return "NodeRegulatorBillboardSet::"; }
        }
        protected override string PointMaterialName { get { return MaterialNames.NodeRegulatorPointMaterial; } }
        
        public RegulatorBillboardSet(SceneDisplay display)
            : base(display)
        {
        }

    }
}
