/*
 * Holds six formatting parts of a style (paragraph, font, tabs, language, borders and numbering)
 * as read-only references. The constructor sets them once, and matching get-only properties expose
 * them.
 */
namespace EVLENO.Utility
{
    public class StyleFormat
    {
        readonly CustomParagraph _customParagraph;
        readonly CustomFont _customFont;
        readonly CustomTabs _customTabs;
        readonly CustomLanguage _customLanguage;
        readonly CustomBorders _customBorders;
        readonly CustomNumbering _customNumbering;

        /// <summary>
        /// Each argument is stored as given, with no null check, so any property may return null.
        /// </summary>
        public StyleFormat(CustomParagraph customParagraph, CustomFont customFont, CustomTabs customTabs, CustomLanguage customLanguage, CustomBorders customBorders, CustomNumbering customNumbering, CustomFrame customFrame)
        {
            _customParagraph = customParagraph;
            _customFont = customFont;
            _customTabs = customTabs;
            _customLanguage = customLanguage;
            _customBorders = customBorders;
            _customNumbering = customNumbering;
        }

        public CustomParagraph CustomParagraph => _customParagraph;

        public CustomFont CustomFont => _customFont;

        public CustomTabs CustomTabs => _customTabs;

        public CustomLanguage CustomLanguage => _customLanguage;

        public CustomBorders CustomBorders => _customBorders;

        public CustomNumbering CustomNumbering => _customNumbering;
    }
}
