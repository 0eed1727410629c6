/*
 * Converts a size property between BoxSize values and expression numbers, formatted text and
 * initial values. Reads go to the owning ObjectRunSpace, reached through Q() on the run-space
 * value, which returns live sizes, the volume and rates of change rather than the passed BoxSize.
 * Writes combine the assigned component with the destination's current values of the other two.
 * All methods share one index scheme: -1 is volume, 0 to 2 are length, width and height, and 3 to
 * 5 are their rates of change.
 */
using System;
using System.Collections.Generic;
using Shapes;

namespace Numeric
{
    //! \~English  @brief この型は Numeric.BoxSize 関連の変換に使用されます。
    //! \~ \brief この型は Numeric.BoxSize 関連の変換に使用されます。
    public class BoxSizeHandler : IValueComparer<BoxSize>, IEqualityComparer<BoxSize>
    {
        //! FromExpressionResultを実行します
        //! \param y これは、値が変換される宛先の値です
        //! \param z これは式の結果です
        //! \param aa これは、変更される要素のインデックスです
        //! \param ab これは実行空間の値です
        //! \returns Numeric.BoxSizeを返します
        public BoxSize FromExpressionResult(BoxSize y, Licensing.ExpressionNumber z, int aa, global::App.Model.StateRunSpace ab)
        {
            // The expression result is read as a double. ab is cast to the BoxSizeElement that
            // identifies the property on the destination.
            double size = z.G();
            BoxSizeElement element = ab as BoxSizeElement;
            global::App.Facility.ObjectRunSpace destination = ab.Q() as global::App.Facility.ObjectRunSpace;
            // Only indices -1 to 2 are writable. Any other index, including the rate indices 3 to
            // 5, returns y unchanged.
            switch (aa)
            {
                case -1:
                    // Only the height changes, using y's own length and width: y of 2 by 3 by 1
                    // assigned 12 becomes 2 by 3 by 2.
                    y.SetVolume(size);
                    break;
                case 0:
                    // A negative length is reported through the owner's runtime error handler with
                    // the value, the element name and a label. The assignment below still takes
                    // place.
                    if (size < 0.0)
                    {
                        ab.Q().runtimeErrorHandler(ab.Q().r().d(), null, ab.Q().DFj, null, string.Format(ModelDefinitions.ErrorMessages.mk(), size, ab.Name, "Length"), null);
                    }
                    // The other two dimensions come from the destination's current size, not from
                    // y. Assigning length 5 when the owner is 4 by 2 by 3 returns 5 by 2 by 3.
                    y.SetWidth(destination.GetSize(element, global::App.Facility.ObjectRunSpace.fyv.EJQ));
                    y.SetHeight(destination.GetSize(element, global::App.Facility.ObjectRunSpace.fyv.EJq));
                    y.SetLength(size);
                    break;
                case 1:
                    // Same steps as the length case: the width is checked and assigned, and length
                    // and height are refreshed from the destination.
                    if (size < 0.0)
                    {
                        ab.Q().runtimeErrorHandler(ab.Q().r().d(), null, ab.Q().DFj, null, string.Format(ModelDefinitions.ErrorMessages.mk(), size, ab.Name, "Width"), null);
                    }
                    y.SetLength(destination.GetSize(element, global::App.Facility.ObjectRunSpace.fyv.EJp));
                    y.SetHeight(destination.GetSize(element, global::App.Facility.ObjectRunSpace.fyv.EJq));
                    y.SetWidth(size);
                    break;
                case 2:
                    // Same steps again for height, with length and width refreshed from the
                    // destination.
                    if (size < 0.0)
                    {
                        ab.Q().runtimeErrorHandler(ab.Q().r().d(), null, ab.Q().DFj, null, string.Format(ModelDefinitions.ErrorMessages.mk(), size, ab.Name, "Height"), null);
                    }
                    y.SetLength(destination.GetSize(element, global::App.Facility.ObjectRunSpace.fyv.EJp));
                    y.SetWidth(destination.GetSize(element, global::App.Facility.ObjectRunSpace.fyv.EJQ));
                    y.SetHeight(size);
                    break;
            }
            return y;
        }

        //! ToExpressionResultを実行します
        //! \param y これは値がコピーされるソースの値です
        //! \param z これは、取得する要素のインデックスです
        //! \param aa これは実行空間の値です
        //! \returns Licensing.ExpressionNumberを返します
        public Licensing.ExpressionNumber ToExpressionResult(BoxSize y, int z, global::App.Model.StateRunSpace aa)
        {
            BoxSizeElement element = aa as BoxSizeElement;
            global::App.Facility.ObjectRunSpace destination = aa.Q() as global::App.Facility.ObjectRunSpace;
            // y is not read here; each index queries the destination directly. An index outside -1
            // to 5 yields ExpressionNumber.ald.
            switch (z)
            {
                case -1:
                    return destination.GetSizeVolume(element);
                case 0:
                    return destination.GetSize(element, global::App.Facility.ObjectRunSpace.fyv.EJp);
                case 1:
                    return destination.GetSize(element, global::App.Facility.ObjectRunSpace.fyv.EJQ);
                case 2:
                    return destination.GetSize(element, global::App.Facility.ObjectRunSpace.fyv.EJq);
                case 3:
                    return destination.GetSizeRateOfChange(element, global::App.Facility.ObjectRunSpace.fyv.EJp);
                case 4:
                    return destination.GetSizeRateOfChange(element, global::App.Facility.ObjectRunSpace.fyv.EJQ);
                case 5:
                    return destination.GetSizeRateOfChange(element, global::App.Facility.ObjectRunSpace.fyv.EJq);
                default:
                    return Licensing.ExpressionNumber.ald;
            }
        }

        //! FormattedValueを実行します
        //! \param y これは現在の表示単位の設定です
        //! \param z これは値です
        //! \param aa これは、表示する要素のインデックスです
        //! \param ab これは実行空間の値です
        //! \returns Stringを返します
        public string FormattedValue(Statistics.IStatisticsSettings y, BoxSize z, int aa, global::App.Model.StateRunSpace ab)
        {
            BoxSizeElement element = ab as BoxSizeElement;
            global::App.Facility.ObjectRunSpace destination = ab.Q() as global::App.Facility.ObjectRunSpace;
            // These defaults apply when the index matches no case, so 0.0 is formatted with an
            // unspecified unit.
            Dorvetec.DorvetecEnums.UnitType unitType = Dorvetec.DorvetecEnums.UnitType.Unspecified;
            double num = 0.0;
            switch (aa)
            {
                // Volume, lengths and rates carry different unit types, so UnitFormatter.A can
                // apply the display units from the settings y.
                case -1:
                    unitType = Dorvetec.DorvetecEnums.UnitType.Volume;
                    num = destination.GetSizeVolume(element);
                    break;
                case 0:
                    unitType = Dorvetec.DorvetecEnums.UnitType.Length;
                    num = destination.GetSize(element, global::App.Facility.ObjectRunSpace.fyv.EJp);
                    break;
                case 1:
                    unitType = Dorvetec.DorvetecEnums.UnitType.Length;
                    num = destination.GetSize(element, global::App.Facility.ObjectRunSpace.fyv.EJQ);
                    break;
                case 2:
                    unitType = Dorvetec.DorvetecEnums.UnitType.Length;
                    num = destination.GetSize(element, global::App.Facility.ObjectRunSpace.fyv.EJq);
                    break;
                case 3:
                    unitType = Dorvetec.DorvetecEnums.UnitType.TravelRate;
                    num = destination.GetSizeRateOfChange(element, global::App.Facility.ObjectRunSpace.fyv.EJp);
                    break;
                case 4:
                    unitType = Dorvetec.DorvetecEnums.UnitType.TravelRate;
                    num = destination.GetSizeRateOfChange(element, global::App.Facility.ObjectRunSpace.fyv.EJQ);
                    break;
                case 5:
                    unitType = Dorvetec.DorvetecEnums.UnitType.TravelRate;
                    num = destination.GetSizeRateOfChange(element, global::App.Facility.ObjectRunSpace.fyv.EJq);
                    break;
            }
            return Statistics.UnitFormatter.A(num, y, unitType);
        }

        //! GetInitialValueを実行します
        //! \param y これは実行空間の値です
        //! \param z これは宛先のオブジェクトです
        //! \returns Numeric.BoxSizeを返します
        public BoxSize GetInitialValue(global::App.Model.StateRunSpace y, global::App.Facility.ObjectRunSpace z)
        {
            // Length, width and height are taken from t(), u() and V() of the BoxInstance behind
            // the run-space value's p().
            BoxInstance instance = y.p() as BoxInstance;
            return new BoxSize(instance.t(), instance.u(), instance.V());
        }

        //! Equalsを実行します
        //! \param y は比較する値です
        //! \param z は比較する値です
        //! \returns boolを返します
        public bool Equals(BoxSize y, BoxSize z) => y.Equals(z);

        //! GetHashCodeを実行します
        //! \param y これは値です
        //! \returns 整数を返します
        public int GetHashCode(BoxSize y) => y.GetHashCode();
    }
}
