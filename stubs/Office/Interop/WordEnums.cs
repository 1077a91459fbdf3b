// Stands in for the Wd… enums of Word's primary interop assembly that the parts name and their own
// declarations (Linked/) don't hold; Word's own values, the names the parts use (and their near kin).
namespace Microsoft.Office.Interop.Word
{
    public enum WdColor { wdColorAutomatic = -16777216, wdColorBlack = 0, wdColorRed = 255, wdColorBlue = 16711680, wdColorGray10 = 15132390, wdColorWhite = 16777215 }
    public enum WdUnderline { wdUnderlineNone = 0, wdUnderlineSingle = 1, wdUnderlineWords = 2, wdUnderlineDouble = 3 }
    public enum WdLineStyle { wdLineStyleNone = 0, wdLineStyleSingle = 1, wdLineStyleDot = 2, wdLineStyleDouble = 7 }
    public enum WdLineWidth { wdLineWidth025pt = 2, wdLineWidth050pt = 4, wdLineWidth075pt = 6, wdLineWidth100pt = 8, wdLineWidth150pt = 12 }
    public enum WdRelativeHorizontalPosition { wdRelativeHorizontalPositionMargin = 0, wdRelativeHorizontalPositionPage = 1, wdRelativeHorizontalPositionColumn = 2, wdRelativeHorizontalPositionCharacter = 3 }
    public enum WdRelativeVerticalPosition { wdRelativeVerticalPositionMargin = 0, wdRelativeVerticalPositionPage = 1, wdRelativeVerticalPositionParagraph = 2, wdRelativeVerticalPositionLine = 3 }
    public enum WdLanguageID { wdLanguageNone = 0, wdNoProofing = 1024, wdEnglishUS = 1033, wdGerman = 1031 }
    public enum WdParagraphAlignment { wdAlignParagraphLeft = 0, wdAlignParagraphCenter = 1, wdAlignParagraphRight = 2, wdAlignParagraphJustify = 3 }
    public enum WdOutlineLevel { wdOutlineLevel1 = 1, wdOutlineLevel2, wdOutlineLevel3, wdOutlineLevel4, wdOutlineLevel5, wdOutlineLevel6, wdOutlineLevel7, wdOutlineLevel8, wdOutlineLevel9, wdOutlineLevelBodyText }
    public enum WdContentControlType { wdContentControlRichText = 0, wdContentControlText = 1, wdContentControlPicture = 2, wdContentControlComboBox = 3, wdContentControlDropdownList = 4, wdContentControlBuildingBlockGallery = 5, wdContentControlDate = 6, wdContentControlGroup = 7, wdContentControlCheckBox = 8, wdContentControlRepeatingSection = 9 }
    public enum WdContentControlDateStorageFormat { wdContentControlDateStorageText = 0, wdContentControlDateStorageDate = 1, wdContentControlDateStorageDateTime = 2 }
    public enum WdBuildingBlockTypes { wdTypeQuickParts = 1, wdTypeCoverPage = 2, wdTypeEquations = 3, wdTypeFooters = 4, wdTypeHeaders = 5 }
    public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }
    public enum WdCompatibilityMode { wdWord2003 = 11, wdWord2007 = 12, wdWord2010 = 14, wdWord2013 = 15, wdCurrent = 65535 }
    public enum WdDocumentType { wdTypeDocument = 0, wdTypeTemplate = 1, wdTypeFrameset = 2 }
    public enum WdGoToItem { wdGoToBookmark = -1, wdGoToSection = 0, wdGoToPage = 1, wdGoToTable = 2, wdGoToLine = 3, wdGoToHeading = 11 }
    public enum WdInformation { wdActiveEndAdjustedPageNumber = 1, wdActiveEndSectionNumber = 2, wdActiveEndPageNumber = 3, wdNumberOfPagesInDocument = 4, wdWithInTable = 12, wdStartOfRangeRowNumber = 13, wdEndOfRangeRowNumber = 14, wdMaximumNumberOfRows = 15, wdStartOfRangeColumnNumber = 16, wdEndOfRangeColumnNumber = 17, wdMaximumNumberOfColumns = 18 }
    public enum WdInlineShapeType { wdInlineShapeEmbeddedOLEObject = 1, wdInlineShapeLinkedOLEObject = 2, wdInlineShapePicture = 3, wdInlineShapeLinkedPicture = 4, wdInlineShapeChart = 12, wdInlineShapeDiagram = 13, wdInlineShapeSmartArt = 15 }
    public enum WdPreferredWidthType { wdPreferredWidthAuto = 1, wdPreferredWidthPercent = 2, wdPreferredWidthPoints = 3 }
    public enum WdSaveFormat { wdFormatDocument = 0, wdFormatRTF = 6, wdFormatXMLDocument = 12, wdFormatDocumentDefault = 16 }
    public enum WdSeekView { wdSeekMainDocument = 0, wdSeekPrimaryHeader = 1, wdSeekPrimaryFooter = 4 }
    public enum WdStatistic { wdStatisticWords = 0, wdStatisticLines = 1, wdStatisticPages = 2, wdStatisticCharacters = 3, wdStatisticParagraphs = 4 }
    public enum WdStoryType { wdMainTextStory = 1, wdFootnotesStory = 2, wdEndnotesStory = 3, wdCommentsStory = 4, wdTextFrameStory = 5, wdEvenPagesHeaderStory = 6, wdPrimaryHeaderStory = 7, wdEvenPagesFooterStory = 8, wdPrimaryFooterStory = 9, wdFirstPageHeaderStory = 10, wdFirstPageFooterStory = 11 }
    public enum WdUnits { wdCharacter = 1, wdWord = 2, wdSentence = 3, wdParagraph = 4, wdLine = 5, wdStory = 6, wdCell = 12, wdRow = 10, wdTable = 15 }
    public enum WdViewType { wdNormalView = 1, wdOutlineView = 2, wdPrintView = 3 }
    public enum WdWindowState { wdWindowStateNormal = 0, wdWindowStateMaximize = 1, wdWindowStateMinimize = 2 }
}
