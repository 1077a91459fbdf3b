using Microsoft.Office.Interop.Word;
using System.Drawing;

namespace EVLENO.Utility
{
    /// <summary>
    /// Provides a container to retrive actual Font format.
    /// </summary>
    public class CustomFont
    {
        /// <summary>
        /// This holds the live Word Font object, not a copy of its values, so reading it later
        /// reflects the document's current state rather than the state when this snapshot was
        /// taken.
        /// </summary>
        private readonly Microsoft.Office.Interop.Word.Font _font;
        /// <summary>
        /// Every field is readonly and set only in the constructor, so a CustomFont is a fixed
        /// record of the values passed in, except FontStyle, which stays settable.
        /// </summary>
        private readonly float _size;
        private readonly Microsoft.Office.Interop.Word.WdColor _fontColor;
        private readonly Microsoft.Office.Interop.Word.WdUnderline _underlineStyle;
        private readonly Microsoft.Office.Interop.Word.WdColor _underlineColor;
        /// <summary>
        /// The effect flags are stored as int rather than bool, so any integer the caller passes is
        /// kept as is; callers comparing them should not assume only 0 and 1.
        /// </summary>
        private readonly int _strikeThrough;
        private readonly int _doubleStrikeThrough;
        private readonly int _shadow;
        private readonly int _smallCaps;
        private readonly int _outLine;
        private readonly int _allCaps;
        private readonly int _superScripts;
        private readonly int _subScripts;
        private readonly int _emboss;
        private readonly int _hidden;
        private readonly int _engrave;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomFont"/> class.
        /// </summary>
        /// <param name="paraFont">Font of the paragraph.</param>
        /// <param name="size">Size of the Font.</param>
        /// <param name="fontcolor">Font color of the Font.</param>
        /// <param name="underlineStyle">Underline style of the Font.</param>
        /// <param name="underLineColor">Underline color of Font.</param>
        /// <param name="strikeThrough">Strike through style of Font.</param>
        /// <param name="shadow">Value indicating whether the font has been set with shadow or not.</param>
        /// <param name="smallCaps">Value indicating whether the font has been set with small caps or not.</param>
        /// <param name="doubleStrikeThrough">Double strikethrough style of Font.</param>
        /// <param name="outLine">Value indicating whether the font has been set with outline effect or not.</param>
        /// <param name="allCaps">Value indicating whether the font has been set with all the characters in captial letters or not.</param>
        /// <param name="superScript">Value indicating whether the font has been set with superscript effect or not.</param>
        /// <param name="emboss">Value indicating whether the font has been set with emboss effect or not.</param>
        /// <param name="subScript">Value indicating whether the font has been set with subscript effect or not.</param>
        /// <param name="hidden">Value indicating whether the font has been set with hidden style or not.</param>
        /// <param name="engrave">Value indicating whether the font has been set with engrave effect or not.</param>
        public CustomFont(Microsoft.Office.Interop.Word.Font paraFont, float size, WdColor fontcolor, WdUnderline underlineStyle, WdColor underLineColor, int strikeThrough, int shadow, int smallCaps,
                          int doubleStrikeThrough, int outLine, int allCaps, int superScript, int emboss, int subScript, int hidden, int engrave)
        {
            // Constructor parameters arrive in a different order from the fields (strikeThrough,
            // shadow, smallCaps, then doubleStrikeThrough); callers must match the parameter list,
            // not the field list.
            this._font = paraFont;
            this._subScripts = subScript;
            this._hidden = hidden;
            this._engrave = engrave;
            this._emboss = emboss;
            this._superScripts = superScript;
            this._allCaps = allCaps;
            this._outLine = outLine;
            this._doubleStrikeThrough = doubleStrikeThrough;
            this._smallCaps = smallCaps;
            this._shadow = shadow;
            this._strikeThrough = strikeThrough;
            this._size = size;
            this._fontColor = fontcolor;
            this._underlineStyle = underlineStyle;
            this._underlineColor = underLineColor;
        }

        /// <summary>
        /// Gets the font.
        /// </summary>
        /// <value>The font.</value>
        /// <returns>returns current paragraph font.</returns>
        public Microsoft.Office.Interop.Word.Font Font
        {
            get
            {
                // Returns the stored reference itself, so changes made through it go straight to
                // the Word document.
                return this._font;
            }
        }

        /// <summary>
        /// Gets or sets the font style.
        /// </summary>
        /// <value>The font style.</value>
        /// <returns>returns current font style.</returns>
        public FontStyle FontStyle { get; set; }

        /// <summary>
        /// Gets the size of the font.
        /// </summary>
        /// <value>The size.</value>
        /// <returns>returns current font size of the font.</returns>
        public float Size
        {
            get
            {
                // Size is held as the float passed in; no range check is made, so zero or negative
                // values are kept unchanged.
                return this._size;
            }
        }

        /// <summary>
        /// Gets the underline style of the font.
        /// </summary>
        /// <value>The underline style of font.</value>
        /// <returns>returns current underlined style of the font.</returns>
        public Microsoft.Office.Interop.Word.WdUnderline UnderlineStyle
        {
            get
            {
                return this._underlineStyle;
            }
        }

        /// <summary>
        /// Gets the underline color of font.
        /// </summary>
        /// <value>The underline color of font.</value>
        /// <returns>returns current underlined color of the font.</returns>
        public Microsoft.Office.Interop.Word.WdColor UnderLineColor
        {
            get
            {
                return this._underlineColor;
            }
        }

        /// <summary>
        /// Gets the color of font.
        /// </summary>
        /// <value>The color of font.</value>
        /// <returns>returns current font color of the font.</returns>
        public Microsoft.Office.Interop.Word.WdColor FontColor
        {
            get
            {
                return this._fontColor;
            }
        }

        /// <summary>
        /// Gets a value indicating whether current font has strike through effect or not.
        /// </summary>
        /// <value><c>true</c> if strike through of font; otherwise, <c>false</c>.</value>
        /// <returns>returns a value indicating whether current font has strike through effect or not.</returns>
        public int StrikeThrough
        {
            get
            {
                // The int is returned exactly as passed to the constructor, even though the
                // documentation speaks of true and false.
                return this._strikeThrough;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the font has been set with shadow or not.
        /// </summary>
        /// <value><c>true</c> if font has been set with shadow ; otherwise, <c>false</c>.</value>
        /// <returns>returns a value indicating whether the font has been set with shadow or not.</returns>
        public int Shadow
        {
            get
            {
                return this._shadow;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the font has been set with small caps or not.
        /// </summary>
        /// <value><c>true</c> if font has been with small caps; otherwise, <c>false</c>.</value>
        /// <returns>returns a value indicating whether the font has been set with small caps or not.</returns>
        public int SmallCaps
        {
            get
            {
                return this._smallCaps;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the font has been set with double strike through effect or not.
        /// </summary>
        /// <value><c>true</c> if font has been set with double strike through; otherwise, <c>false</c>.</value>
        /// <returns>Returns a value indicating whether the font has been set with double strike through effect or not.</returns>
        public int DoubleStrikeThrough
        {
            get
            {
                // Double strikethrough is stored independently of StrikeThrough; nothing here
                // stops both from being set at once.
                return this._doubleStrikeThrough;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the font has been set with outline effect or not.
        /// </summary>
        /// <value><c>true</c> if font has been set with outline effect; otherwise, <c>false</c>.</value>
        /// <returns>Returns a value indicating whether the font has been set with outline effect or not.</returns>
        public int OutLine
        {
            get
            {
                return this._outLine;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the font has been set with all the characters in capitals or not.
        /// </summary>
        /// <value><c>true</c> if font have been set with all capital characters; otherwise, <c>false</c>.</value>
        /// <returns>Returns a value indicating whether the font has been set with all the characters in capitals or not.</returns>
        public int AllCaps
        {
            get
            {
                return this._allCaps;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the font has been set with superscript effect or not.
        /// </summary>
        /// <value><c>true</c> if font has been set with superscripts;  otherwise, <c>false</c>.</value>
        /// <returns>Returns a value indicating whether the font has been set with superscript effect or not.</returns>
        public int SuperScripts
        {
            get
            {
                // Superscript and subscript are kept as separate values with no check that they
                // exclude each other.
                return this._superScripts;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the font has been set with emboss effect or not.
        /// </summary>
        /// <value><c>true</c> if font has been set with emboss; otherwise, <c>false</c>.</value>
        /// <returns>Returns a value indicating whether the font has been set with emboss effect or not.</returns>
        public int Emboss
        {
            get
            {
                return this._emboss;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the font has been set with subscripts or not.
        /// </summary>
        /// <value><c>true</c> if font has been set with subscripts; otherwise, <c>false</c>.</value>
        /// <returns>Returns a value indicating whether the font has been set with subscript effect or not.</returns>
        public int SubScripts
        {
            get
            {
                // Returns the subscript value as given, with no normalisation.
                return this._subScripts;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the font has been set with hidden style or not.
        /// </summary>
        /// <value><c>true</c> if font has been set with hidden style; otherwise <c>false</c>.</value>
        /// <returns>Returns a value indicating whether the font has been set with hidden style or not.</returns>
        public int Hidden
        {
            get
            {
                // A hidden value is only recorded here; nothing in this class hides or shows text.
                return this._hidden;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the font has been set with engrave effect or not.
        /// </summary>
        /// <value><c>true</c> if font is set with engrave effect; otherwise, <c>false</c>.</value>
        /// <returns>Returns a value indicating whether the font has been set with engrave effect or not.</returns>
        public int Engrave
        {
            get
            {
                // Engrave is stored separately from Emboss, so both may be set together.
                return this._engrave;
            }
        }
    }
}
