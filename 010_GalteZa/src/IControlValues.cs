namespace GalteZa
{
    /// <summary>
    /// Control values are strings and are read and written by control name.
    /// </summary>
    public interface IControlValues
    {
        // Note that returned string values are intended to be name-referenced, so IControlValues are not intended to be read and
        // written from an IPropertyReader. By extension, dynamic run-time reading and writing is not intended for IControlValues
        //
        string this[string controlName] { get; set; }
    }
}
