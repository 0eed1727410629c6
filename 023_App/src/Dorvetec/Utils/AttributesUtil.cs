/*
 * Declares two attributes: ColumnOptionsAttribute carries the display settings of a column
 * (visible, width, fixed width, editable) and compares by those four values, while
 * DeprecatedAttribute is a marker with no data that a class may carry once.
 */
using System;

namespace Dorvetec.Utils
{

    #region Column Options

    [System.Reflection.Obfuscation(Exclude = true)]
    class ColumnOptionsAttribute : Attribute
    {
        #region 构造函数和析构函数

        public ColumnOptionsAttribute()
        {
            Visible = true;
            // With no named arguments, an attribute describes a visible, editable column whose
            // width is not fixed and whose width is -1.
            Width = -1;
            FixedWidth = false;
            Editable = true;
        }

        #endregion

        #region Properties

        public bool Visible { get; set; }

        public int Width { get; set; }

        public bool FixedWidth { get; set; }

        public bool Editable { get; set; }

        #endregion

        #region 公共方法和操作符

        public override bool Equals(object obj)
        {
            var nullline = obj as ColumnOptionsAttribute;
            // Two ColumnOptionsAttribute objects are equal when all four properties match. Any
            // other object, null included, goes to base.Equals.
            return nullline != null ? Visible == nullline.Visible && Width == nullline.Width &&
                                      FixedWidth == nullline.FixedWidth && Editable == nullline.Editable : base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Mixes the same four properties that Equals compares, so equal attributes always give
            // equal hash codes.
            return (((unchecked(1276666922*-1521134295) + Visible.GetHashCode())*-1521134295 + Width.GetHashCode())*
                    -1521134295 + FixedWidth.GetHashCode())*-1521134295 + Editable.GetHashCode();
        }

        #endregion
    }

    #endregion

    #region Deprecated Classes

    [System.AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [System.Reflection.Obfuscation(Exclude = true)]
    class DeprecatedAttribute : Attribute
    {
        public DeprecatedAttribute() { }
    }

    #endregion
}
