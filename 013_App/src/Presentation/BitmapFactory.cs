using System.Drawing;

namespace Presentation
{
    /// <summary>
    /// Gives the bitmaps the breakpoint markers draw with, and the texts and images its callers read
    /// from its resources. The art is missing, so each image is a blank placeholder; the enabled icon
    /// is the breakpoint image the flow diagram shows.
    /// </summary>
    internal static class BitmapFactory
    {
        /// <summary>
        /// The icon of an enabled breakpoint; each call gives a new bitmap the caller may keep.
        /// </summary>
        internal static Bitmap D()
        {
            return new Bitmap(UiStrings.BreakpointSmallImage);
        }

        /// <summary>
        /// The icon of a disabled breakpoint: a blank bitmap the size of the enabled icon.
        /// </summary>
        internal static Bitmap d()
        {
            Bitmap enabled = UiStrings.BreakpointSmallImage;
            return new Bitmap(enabled.Width, enabled.Height);
        }

        /// <summary>
        /// The units caption of an expression row, the one other property rows take from
        /// ResourceStrings.UnitsLabel.
        /// </summary>
        internal static string ExpressionImageKey() => AddInContexts.ResourceStrings.UnitsLabel();

        /// <summary>
        /// The units description of an expression row, as ResourceStrings.UnitsDescription gives it.
        /// </summary>
        internal static string ExpressionSelectedImageKey() => AddInContexts.ResourceStrings.UnitsDescription();

        private static System.Resources.ResourceManager resourceManager;

        /// <summary>
        /// The texts and images of this class, read from its resources under the names callers call.
        /// </summary>
        internal static System.Resources.ResourceManager ResourceManager
        {
            get { return resourceManager ??= new System.Resources.ResourceManager("Presentation.BitmapFactory", typeof(BitmapFactory).Assembly); }
        }

        internal static string AttachedDescription() => ResourceManager.GetString("AttachedDescription");

        internal static string AttachedLabel() => ResourceManager.GetString("AttachedLabel");

        internal static string AttachedObjectCaption() => ResourceManager.GetString("AttachedObjectCaption");

        internal static string AttachedObjectHelp() => ResourceManager.GetString("AttachedObjectHelp");

        internal static string B() => ResourceManager.GetString("B");

        internal static string BA() => ResourceManager.GetString("BA");

        internal static string BC() => ResourceManager.GetString("BC");

        internal static string BK() => ResourceManager.GetString("BK");

        internal static string BL() => ResourceManager.GetString("BL");

        internal static string BackColorCaption() => ResourceManager.GetString("BackColorCaption");

        internal static string BackColorDescription() => ResourceManager.GetString("BackColorDescription");

        internal static string BackgroundColorCaption() => ResourceManager.GetString("BackgroundColorCaption");

        internal static string BackgroundColorHelp() => ResourceManager.GetString("BackgroundColorHelp");

        internal static string Bc() => ResourceManager.GetString("Bc");

        internal static string Bl() => ResourceManager.GetString("Bl");

        internal static string BorderColorCaption() => ResourceManager.GetString("BorderColorCaption");

        internal static string BorderColorDescription() => ResourceManager.GetString("BorderColorDescription");

        internal static string C() => ResourceManager.GetString("C");

        internal static string CD() => ResourceManager.GetString("CD");

        internal static string CF() => ResourceManager.GetString("CF");

        internal static string CG() => ResourceManager.GetString("CG");

        internal static string CH() => ResourceManager.GetString("CH");

        internal static string CJ() => ResourceManager.GetString("CJ");

        internal static string CK() => ResourceManager.GetString("CK");

        internal static string CL() => ResourceManager.GetString("CL");

        internal static string CS() => ResourceManager.GetString("CS");

        internal static string CT() => ResourceManager.GetString("CT");

        internal static string CU() => ResourceManager.GetString("CU");

        internal static string CV() => ResourceManager.GetString("CV");

        internal static string CX() => ResourceManager.GetString("CX");

        internal static string CY() => ResourceManager.GetString("CY");

        internal static string Ce() => ResourceManager.GetString("Ce");

        internal static string Cf() => ResourceManager.GetString("Cf");

        internal static string Cg() => ResourceManager.GetString("Cg");

        internal static string Ci() => ResourceManager.GetString("Ci");

        internal static string Cj() => ResourceManager.GetString("Cj");

        internal static string Ck() => ResourceManager.GetString("Ck");

        internal static string ColorDescription() => ResourceManager.GetString("ColorDescription");

        internal static string ColorLabel() => ResourceManager.GetString("ColorLabel");

        internal static string ContainerDescription() => ResourceManager.GetString("ContainerDescription");

        internal static string ContainerLabel() => ResourceManager.GetString("ContainerLabel");

        internal static Bitmap CreateFlowLineTexture() => (Bitmap)ResourceManager.GetObject("CreateFlowLineTexture");

        internal static string Cs() => ResourceManager.GetString("Cs");

        internal static string Ct() => ResourceManager.GetString("Ct");

        internal static string Cu() => ResourceManager.GetString("Cu");

        internal static string Cv() => ResourceManager.GetString("Cv");

        internal static string Cw() => ResourceManager.GetString("Cw");

        internal static string Cx() => ResourceManager.GetString("Cx");

        internal static string Cz() => ResourceManager.GetString("Cz");

        internal static string E() => ResourceManager.GetString("E");

        internal static string EvaluationErrorText() => ResourceManager.GetString("EvaluationErrorText");

        internal static string ExpressionCaption() => ResourceManager.GetString("ExpressionCaption");

        internal static string ExpressionDescription() => ResourceManager.GetString("ExpressionDescription");

        internal static string ExpressionHelp() => ResourceManager.GetString("ExpressionHelp");

        internal static string ExpressionLabel() => ResourceManager.GetString("ExpressionLabel");

        internal static string ExpressionValueLabel() => ResourceManager.GetString("ExpressionValueLabel");

        internal static string ExpressionValuesDescription() => ResourceManager.GetString("ExpressionValuesDescription");

        internal static string ExpressionValuesLabel() => ResourceManager.GetString("ExpressionValuesLabel");

        internal static string F() => ResourceManager.GetString("F");

        internal static string FilterCaption() => ResourceManager.GetString("FilterCaption");

        internal static string FilterDescription() => ResourceManager.GetString("FilterDescription");

        internal static string G() => ResourceManager.GetString("G");

        internal static string GetArgumentCategory() => ResourceManager.GetString("GetArgumentCategory");

        internal static string GetArgumentTableRefDescription() => ResourceManager.GetString("GetArgumentTableRefDescription");

        internal static string GetAttachedToDescription() => ResourceManager.GetString("GetAttachedToDescription");

        internal static string GetAttachedToName() => ResourceManager.GetString("GetAttachedToName");

        internal static string GetColorCategory() => ResourceManager.GetString("GetColorCategory");

        internal static string GetColorTableRefDescription() => ResourceManager.GetString("GetColorTableRefDescription");

        internal static string GetDefaultFloorLabelText() => ResourceManager.GetString("GetDefaultFloorLabelText");

        internal static string GetFloorLabelDescription() => ResourceManager.GetString("GetFloorLabelDescription");

        internal static string GetFloorLabelName() => ResourceManager.GetString("GetFloorLabelName");

        internal static string GetPathDecoratorClassName() => ResourceManager.GetString("GetPathDecoratorClassName");

        internal static string GetPathDecoratorClassSummary() => ResourceManager.GetString("GetPathDecoratorClassSummary");

        internal static string GetPathDecoratorNameLabel() => ResourceManager.GetString("GetPathDecoratorNameLabel");

        internal static string GetPathDecoratorNameSummary() => ResourceManager.GetString("GetPathDecoratorNameSummary");

        internal static string GetRepeatPartClassName() => ResourceManager.GetString("GetRepeatPartClassName");

        internal static string GetRepeatPartClassSummary() => ResourceManager.GetString("GetRepeatPartClassSummary");

        internal static string GetRepeatPartSpacingLabel() => ResourceManager.GetString("GetRepeatPartSpacingLabel");

        internal static string GetRepeatPartSpacingSummary() => ResourceManager.GetString("GetRepeatPartSpacingSummary");

        internal static string GetSeriesCategory() => ResourceManager.GetString("GetSeriesCategory");

        internal static string GetSeriesTableRefDescription() => ResourceManager.GetString("GetSeriesTableRefDescription");

        internal static string GetValueCategory() => ResourceManager.GetString("GetValueCategory");

        internal static string GetValueTableRefDescription() => ResourceManager.GetString("GetValueTableRefDescription");

        internal static string GetViewHotKeyFormat() => ResourceManager.GetString("GetViewHotKeyFormat");

        internal static string GetWatchHotKeyFormat() => ResourceManager.GetString("GetWatchHotKeyFormat");

        internal static string H() => ResourceManager.GetString("H");

        internal static string HeaderBackColorCaption() => ResourceManager.GetString("HeaderBackColorCaption");

        internal static string HeaderBackColorDescription() => ResourceManager.GetString("HeaderBackColorDescription");

        internal static string HeaderTextColorCaption() => ResourceManager.GetString("HeaderTextColorCaption");

        internal static string HeaderTextColorDescription() => ResourceManager.GetString("HeaderTextColorDescription");

        internal static string I() => ResourceManager.GetString("I");

        internal static string J() => ResourceManager.GetString("J");

        internal static string L() => ResourceManager.GetString("L");

        internal static string NameCaption() => ResourceManager.GetString("NameCaption");

        internal static string NameDescription() => ResourceManager.GetString("NameDescription");

        internal static string O() => ResourceManager.GetString("O");

        internal static string P() => ResourceManager.GetString("P");

        internal static string QueueNameDescription() => ResourceManager.GetString("QueueNameDescription");

        internal static string QueueNameLabel() => ResourceManager.GetString("QueueNameLabel");

        internal static string StackedBarClassName() => ResourceManager.GetString("StackedBarClassName");

        internal static string StackedBarDescription() => ResourceManager.GetString("StackedBarDescription");

        internal static string StatusCategory() => ResourceManager.GetString("StatusCategory");

        internal static string StatusLabelDescription() => ResourceManager.GetString("StatusLabelDescription");

        internal static string StatusLabelName() => ResourceManager.GetString("StatusLabelName");

        internal static string StatusTableDescription() => ResourceManager.GetString("StatusTableDescription");

        internal static string StatusTableName() => ResourceManager.GetString("StatusTableName");

        internal static string StorageAreaDescription() => ResourceManager.GetString("StorageAreaDescription");

        internal static string StorageAreaLabel() => ResourceManager.GetString("StorageAreaLabel");

        internal static string StorageBinDescription() => ResourceManager.GetString("StorageBinDescription");

        internal static string StorageBinLabel() => ResourceManager.GetString("StorageBinLabel");

        internal static string T() => ResourceManager.GetString("T");

        internal static string TableCategory() => ResourceManager.GetString("TableCategory");

        internal static string TableNameCaption() => ResourceManager.GetString("TableNameCaption");

        internal static string TableNameDescription() => ResourceManager.GetString("TableNameDescription");

        internal static string TableNotFound() => ResourceManager.GetString("TableNotFound");

        internal static string TextColorCaption() => ResourceManager.GetString("TextColorCaption");

        internal static string TextColorDescription() => ResourceManager.GetString("TextColorDescription");

        internal static string TextColorHelp() => ResourceManager.GetString("TextColorHelp");

        internal static string TotalExpressionDescription() => ResourceManager.GetString("TotalExpressionDescription");

        internal static string TotalExpressionLabel() => ResourceManager.GetString("TotalExpressionLabel");

        internal static string TypeDescription() => ResourceManager.GetString("TypeDescription");

        internal static string TypeLabel() => ResourceManager.GetString("TypeLabel");

        internal static string V() => ResourceManager.GetString("V");

        internal static string ValueDescription() => ResourceManager.GetString("ValueDescription");

        internal static string ValueLabel() => ResourceManager.GetString("ValueLabel");

        internal static string W() => ResourceManager.GetString("W");

        internal static string X() => ResourceManager.GetString("X");

        internal static string Y() => ResourceManager.GetString("Y");

        internal static string aB() => ResourceManager.GetString("aB");

        internal static string aE() => ResourceManager.GetString("aE");

        internal static string aF() => ResourceManager.GetString("aF");

        internal static string aL() => ResourceManager.GetString("aL");

        internal static string aQ() => ResourceManager.GetString("aQ");

        internal static string aR() => ResourceManager.GetString("aR");

        internal static string aU() => ResourceManager.GetString("aU");

        internal static string aV() => ResourceManager.GetString("aV");

        internal static string aa() => ResourceManager.GetString("aa");

        internal static string ab() => ResourceManager.GetString("ab");

        internal static string ad() => ResourceManager.GetString("ad");

        internal static string ae() => ResourceManager.GetString("ae");

        internal static string ak() => ResourceManager.GetString("ak");

        internal static string ap() => ResourceManager.GetString("ap");

        internal static string aq() => ResourceManager.GetString("aq");

        internal static string at() => ResourceManager.GetString("at");

        internal static string au() => ResourceManager.GetString("au");

        internal static string az() => ResourceManager.GetString("az");

        internal static string b() => ResourceManager.GetString("b");

        internal static string bE() => ResourceManager.GetString("bE");

        internal static string bI() => ResourceManager.GetString("bI");

        internal static string bM() => ResourceManager.GetString("bM");

        internal static string bc() => ResourceManager.GetString("bc");

        internal static string bh() => ResourceManager.GetString("bh");

        internal static string bl() => ResourceManager.GetString("bl");

        internal static string c() => ResourceManager.GetString("c");

        internal static string cA() => ResourceManager.GetString("cA");

        internal static string cB() => ResourceManager.GetString("cB");

        internal static Bitmap cC() => (Bitmap)ResourceManager.GetObject("cC");

        internal static string ca() => ResourceManager.GetString("ca");

        internal static string cb() => ResourceManager.GetString("cb");

        internal static string e() => ResourceManager.GetString("e");

        internal static string h() => ResourceManager.GetString("h");

        internal static string j() => ResourceManager.GetString("j");

        internal static string q() => ResourceManager.GetString("q");

        internal static string t() => ResourceManager.GetString("t");

        internal static string u() => ResourceManager.GetString("u");

        internal static string v() => ResourceManager.GetString("v");

        internal static string z() => ResourceManager.GetString("z");
    }
}
