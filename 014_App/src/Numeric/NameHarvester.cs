/*
 * Builds a sorted list of dotted reference names for a facility model. Subclasses supply
 * HarvestNamesFrom, which gives the names one object exposes. HarvestNames applies it to the
 * model's dIb object. When asked, it also walks the model's dhx, dhY and dhz collections, prefixes
 * each object's names with its path, and recurses into the facility model of each attached object
 * type.
 */
using System;
using System.Collections.Generic;

namespace Numeric
{
    //! \~ \brief このクラスは、空間内のオブジェクトから参照可能な名前を収集する方法を提供します。
    public abstract class NameHarvester
    {
        protected abstract string[] HarvestNamesFrom(s.ModelObject y);

        //! 空間内の参照可能な名前を収集します
        //! \param y これは空間です
        //! \param z これは、空間内の子オブジェクトの名前も含めるかどうかです
        //! \returns 並べ替えた名前の一覧を返します
        public List<string> HarvestNames(global::App.Facility.FacilityModel y, bool z)
        {
            List<string> aa = new List<string>();
            AddNames(y.dIb, string.Empty, aa);
            if (z)
            {
                AddContainerNames(y, string.Empty, aa);
            }
            // Sorting runs once, after every level is gathered. Duplicate names are kept.
            aa.Sort();
            return aa;
        }

        private void AddNames(s.ModelObject y, string z, List<string> aa)
        {
            string[] af = this.HarvestNamesFrom(y);
            // With prefix Tank and harvested name Level the result is Tank.Level. An empty prefix
            // adds names bare.
            string ab = string.IsNullOrEmpty(z) ? string.Empty : z + ".";
            foreach (string ae in af)
            {
                aa.Add(ab + ae);
            }
        }

        private void AddContainerNames(global::App.Facility.FacilityModel y, string z, List<string> aa)
        {
            foreach (s.ModelObject ac in y.dhx)
            {
                this.AddObjectNames(ac, z, aa);
            }
            foreach (global::App.Facility.AttachedObjectType ae in y.dhY)
            {
                this.AddObjectNames(ae, z, aa);
            }
            foreach (x.ExtraReference ag in y.dhz)
            {
                this.AddObjectNames(ag, z, aa);
            }
        }

        private void AddObjectNames(s.ModelObject y, string z, List<string> aa)
        {
            Curves.IndexedElement ab = y as Curves.IndexedElement;
            // An indexed element for which IsAReference() or bv() holds is skipped, together with
            // all names beneath it.
            if (ab != null && (ab.Cc().IsAReference() || ab.Cc().bv()))
            {
                return;
            }
            if (z != string.Empty)
            {
                z += ".";
            }
            z += y.InstanceName;
            // An indexed element is addressed through its first entry, so an element named Pumps
            // yields names such as Pumps[1].Rate.
            if (y is Curves.IndexedElement)
            {
                z += "[1]";
            }
            this.AddNames(y, z, aa);
            global::App.Facility.AttachedObjectType wO = y as global::App.Facility.AttachedObjectType;
            if (wO != null)
            {
                // Recursing with the extended prefix nests paths, giving Outer.Inner.Name for an
                // object inside an attached type. z is a local copy, so the caller's prefix is
                // unaffected.
                this.AddContainerNames(wO.Ctu as global::App.Facility.FacilityModel, z, aa);
            }
        }
    }
}
