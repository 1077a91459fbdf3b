using System;
using System.Globalization;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace SmartOffice.Word.OpenXml.TemplateLibrary
{
    public static partial class CustomStylesPart
    {
        /// <summary>
        /// Adds a numbering part holding one bullet list with the given number of levels (1-9),
        /// each level indented 720 twips further, and the list instances 1 and 2; the templates'
        /// list paragraphs refer to instance 1.
        /// </summary>
        private static NumberingDefinitionsPart AddNumberingPartToPackage(WordprocessingDocument document, int level)
        {
            var numberingPart = document.MainDocumentPart.AddNewPart<NumberingDefinitionsPart>();
            // The id 0 must match the AbstractNumId value 0 that both instances below refer to.
            var abstractNum = new AbstractNum(new MultiLevelType { Val = MultiLevelValues.HybridMultilevel }) { AbstractNumberId = 0 };
            // Clamped to Word's nine list levels: 0 or less gives one level and 12 gives nine.
            int levels = Math.Max(1, Math.Min(9, level));
            for (int i = 0; i < levels; i++)
            {
                abstractNum.Append(new Level(
                    new StartNumberingValue { Val = 1 },
                    new NumberingFormat { Val = NumberFormatValues.Bullet },
                    new LevelText { Val = "\u00B7" },
                    new LevelJustification { Val = LevelJustificationValues.Left },
                    new PreviousParagraphProperties(new Indentation { Left = (720 * (i + 1)).ToString(CultureInfo.InvariantCulture), Hanging = "360" }),
                    new NumberingSymbolRunProperties(new RunFonts { Ascii = "Symbol", HighAnsi = "Symbol", Hint = FontTypeHintValues.Default }))
                { LevelIndex = i });
            }

            numberingPart.Numbering = new Numbering(
                abstractNum,
                new NumberingInstance(new AbstractNumId { Val = 0 }) { NumberID = 1 },
                new NumberingInstance(new AbstractNumId { Val = 0 }) { NumberID = 2 });
            // Writes the numbering XML into the part. Without it the part stays empty.
            numberingPart.Numbering.Save(numberingPart);
            return numberingPart;
        }
    }
}
