/*
 * String constants holding the ids of paragraph, table and character styles, written in style-id
 * form without spaces, e.g. "Heading1" rather than the display name "Heading 1".
 */
namespace EVLENO.Utility
{
    public class HeadingStyles
    {
        /// <summary>
        /// Because these are const, their values are copied into calling assemblies at compile
        /// time, so changing one requires recompiling the callers.
        /// </summary>
        public const string TableNormalStyle = @"TableNormal";
        public const string PlaceHolderStyle = @"PlaceholderText";
        public const string DefaultParagraphFontStyle = @"DefaultParagraphFont";
        public const string Heading1 = @"Heading1";
        public const string Heading2 = @"Heading2";
        public const string Heading3 = @"Heading3";
        public const string Heading4 = @"Heading4";
        public const string Heading5 = @"Heading5";
        public const string Heading6 = @"Heading6";
        public const string Heading7 = @"Heading7";
        public const string Heading8 = @"Heading8";
        public const string Heading9 = @"Heading9";
        public const string Heading10 = @"Heading10";
        public const string Normal = @"Normal";
        public const string ListParagraph = @"ListParagraph";
    }
}
