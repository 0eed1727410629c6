// Stand-in for DevExpress XtraRichEdit.UI: the ribbon pages, groups and command items of a rich text editor (plain
// bar items and ribbon parts; the word-processing commands they stand for belong to the editor, which is not here).
namespace DevExpress.XtraRichEdit.UI
{
    public class AddSpacingAfterParagraphItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class AddSpacingBeforeParagraphItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class CapitalizeEachWordCaseItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangeFloatingObjectAlignmentItem : DevExpress.XtraBars.BarSubItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangeFloatingObjectFillColorItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangeFloatingObjectOutlineColorItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangeFloatingObjectOutlineWeightItem : DevExpress.XtraBars.BarEditItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangeFloatingObjectTextWrapTypeItem : DevExpress.XtraBars.BarSubItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangeFontColorItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangeFontHighlightColorItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangeFontNameItem : DevExpress.XtraBars.BarEditItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangeFontSizeItem : DevExpress.XtraBars.BarEditItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangePageColorItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangeParagraphBackColorItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangeParagraphLineSpacingItem : DevExpress.XtraBars.BarSubItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangeTableBorderColorItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangeTableBorderLineStyleItem : DevExpress.XtraBars.BarEditItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangeTableBorderLineWeightItem : DevExpress.XtraBars.BarEditItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangeTableBordersItem : DevExpress.XtraBars.BarSubItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangeTableCellsShadingItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ChangeTextCaseItem : DevExpress.XtraBars.BarSubItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ClearFormattingItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ClipboardRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class CommonRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class CopyItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class CutItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class DecreaseIndentItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class DeleteTableColumnsItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class DeleteTableElementsItem : DevExpress.XtraBars.BarSubItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class DeleteTableItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class DeleteTableRowsItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class DeleteWatermarkItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class EditingRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class FileOpenItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class FileRibbonPage : DevExpress.XtraBars.Ribbon.RibbonPage
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class FindItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class FloatingObjectBringForwardItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class FloatingObjectBringForwardSubItem : DevExpress.XtraBars.BarSubItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class FloatingObjectBringInFrontOfTextItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class FloatingObjectBringToFrontItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class FloatingObjectSendBackwardItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class FloatingObjectSendBackwardSubItem : DevExpress.XtraBars.BarSubItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class FloatingObjectSendBehindTextItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class FloatingObjectSendToBackItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class FloatingPictureToolsArrangePageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class FloatingPictureToolsFormatPage : DevExpress.XtraBars.Ribbon.RibbonPage
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class FloatingPictureToolsShapeStylesPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class FontRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class FontSizeDecreaseItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class FontSizeIncreaseItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class GalleryChangeStyleItem : DevExpress.XtraBars.Ribbon.RibbonGalleryBarItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class GalleryChangeTableStyleItem : DevExpress.XtraBars.Ribbon.RibbonGalleryBarItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class HomeRibbonPage : DevExpress.XtraBars.Ribbon.RibbonPage
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class IllustrationsRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class IncreaseIndentItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class InsertBookmarkItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class InsertFloatingPictureItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class InsertHyperlinkItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class InsertPictureItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class InsertRibbonPage : DevExpress.XtraBars.Ribbon.RibbonPage
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class InsertSymbolItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class InsertTableColumnToLeftItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class InsertTableColumnToRightItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class InsertTableItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class InsertTableRowAboveItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class InsertTableRowBelowItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class LinksRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class MakeTextLowerCaseItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class MakeTextUpperCaseItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class MergeTableCellsItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class PageBackgroundRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class PageLayoutRibbonPage : DevExpress.XtraBars.Ribbon.RibbonPage
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ParagraphRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class PasteItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class PasteSpecialItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class RedoItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class RemoveSpacingAfterParagraphItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class RemoveSpacingBeforeParagraphItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ReplaceItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ResetTableCellsAllBordersItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class RtlDecreaseIndentItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class RtlIncreaseIndentItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class RtlToggleBulletedListItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class RtlToggleMultiLevelListItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class RtlToggleNumberingListItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SelectTableCellItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SelectTableColumnItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SelectTableElementsItem : DevExpress.XtraBars.BarSubItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SelectTableItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SelectTableRowItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetDoubleParagraphSpacingItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetFloatingObjectBehindTextWrapTypeItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetFloatingObjectBottomCenterAlignmentItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetFloatingObjectBottomLeftAlignmentItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetFloatingObjectBottomRightAlignmentItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetFloatingObjectInFrontOfTextWrapTypeItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetFloatingObjectInlineTextWrapTypeItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetFloatingObjectMiddleCenterAlignmentItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetFloatingObjectMiddleLeftAlignmentItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetFloatingObjectMiddleRightAlignmentItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetFloatingObjectSquareTextWrapTypeItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetFloatingObjectThroughTextWrapTypeItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetFloatingObjectTightTextWrapTypeItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetFloatingObjectTopAndBottomTextWrapTypeItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetFloatingObjectTopCenterAlignmentItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetFloatingObjectTopLeftAlignmentItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetFloatingObjectTopRightAlignmentItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetSesquialteralParagraphSpacingItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SetSingleParagraphSpacingItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ShowDeleteTableCellsFormItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ShowLineSpacingFormItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ShowSplitTableCellsForm : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ShowTableOptionsFormItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ShowTablePropertiesFormItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SplitTableItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class StylesRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class SymbolsRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class TableAlignmentRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class TableCellSizeRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class TableDesignRibbonPage : DevExpress.XtraBars.Ribbon.RibbonPage
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class TableDrawBordersRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class TableLayoutRibbonPage : DevExpress.XtraBars.Ribbon.RibbonPage
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class TableMergeRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class TableRowsAndColumnsRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class TableStyleOptionsRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class TableStylesRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class TableTableRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class TablesRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleBandedColumnsItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleBandedRowsItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleBulletedListItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleFirstColumnItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleFirstRowItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleFontBoldItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleFontDoubleStrikeoutItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleFontDoubleUnderlineItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleFontItalicItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleFontStrikeoutItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleFontSubscriptItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleFontSuperscriptItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleFontUnderlineItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleLastColumnItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleLastRowItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleMultiLevelListItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleNumberingListItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleParagraphAlignmentArabicJustifyGroupItem : DevExpress.XtraBars.BarSubItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleParagraphAlignmentArabicJustifyItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleParagraphAlignmentCenterItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleParagraphAlignmentDistributeItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleParagraphAlignmentJustifyHighItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleParagraphAlignmentJustifyItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleParagraphAlignmentJustifyLowItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleParagraphAlignmentJustifyMediumItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleParagraphAlignmentLeftItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleParagraphAlignmentRightItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleParagraphAlignmentThaiDistributeItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleParagraphLeftToRightItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleParagraphRightToLeftItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleShowTableGridLinesItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleShowWhitespaceItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableAutoFitContentsItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableAutoFitItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableAutoFitWindowItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsAllBordersItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsBottomBorderItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsBottomCenterAlignmentItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsBottomLeftAlignmentItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsBottomRightAlignmentItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsInsideBorderItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsInsideHorizontalBorderItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsInsideVerticalBorderItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsLeftBorderItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsMiddleCenterAlignmentItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsMiddleLeftAlignmentItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsMiddleRightAlignmentItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsOutsideBorderItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsRightBorderItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsTopBorderItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsTopCenterAlignmentItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsTopLeftAlignmentItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableCellsTopRightAlignmentItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTableFixedColumnWidthItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class ToggleTextCaseItem : DevExpress.XtraBars.BarCheckItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class UndoItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }

    public class WatermarkItem : DevExpress.XtraBars.BarButtonItem
    {
        public RichEditControl RichEditControl { get; set; }
    }
}
