/*
 * Display bits as powers of two, plus handler delegates for selection and value changes.
 */
namespace App.Views
{
    enum DisplayFlags
    {
        None = 0,
        Bit0 = 1,
        Bit1 = 2,
        Bit2 = 4,
        Bit3 = 8,
        Bit4 = 16,
        Bit5 = 32,
        Bit6 = 64,
        Bit7 = 128,
    }

    delegate void SelectionChangedHandler(object sender, SelectionArgs e);

    delegate void ValueChangedHandler(object sender, ValueArgs e);
}
