using Microsoft.Office.Interop.Word;

namespace EVLENO.Utility
{
    /// <summary>
    /// Provides a container to retrieve paragraph format.
    /// </summary>
    public class CustomParagraph
    {
        /// <summary>
        /// All paragraph values are readonly and fixed by the constructor, so an instance records
        /// the state at the time it was built.
        /// </summary>
        private readonly WdParagraphAlignment _alignment;
        private readonly float _leftIndent;
        private readonly float _rightIndent;
        private readonly WdOutlineLevel _outlineLevel;
        /// <summary>
        /// The special-pane value is stored as a plain float with no unit conversion or check.
        /// </summary>
        private readonly float _specialpane;
        private readonly float _spaceBefore;
        private readonly float _spaceAfter;
        private readonly float _lineSpacing;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomParagraph"/> class.
        /// </summary>
        /// <param name="paragraphAlignment">Paragraph alignment.</param>
        /// <param name="leftIndent">Left indent for the paragraph.</param>
        /// <param name="rightIndent">Right indent for the paragraph.</param>
        /// <param name="outlineLevel">Outline level for the paragraph.</param>
        /// <param name="specialPane">Specialpane for the paragraph.</param>
        /// <param name="spaceBefore">Space before the paragraph.</param>
        /// <param name="spaceAfter">Space after the paragraph.</param>
        /// <param name="lineSpacing">Line spacing between the lines in paragraph.</param>
        public CustomParagraph(WdParagraphAlignment paragraphAlignment, float leftIndent, float rightIndent, WdOutlineLevel outlineLevel, float specialPane, float spaceBefore, float spaceAfter, float lineSpacing)
        {
            this._alignment = paragraphAlignment;
            this._leftIndent = leftIndent;
            this._rightIndent = rightIndent;
            this._outlineLevel = outlineLevel;
            // The constructor copies every argument straight into its field with no validation, so
            // negative indents or spacing are kept unchanged.
            this._specialpane = specialPane;
            this._spaceBefore = spaceBefore;
            this._spaceAfter = spaceAfter;
            this._lineSpacing = lineSpacing;
        }

        /// <summary>
        /// Gets the alignment of the paragraph.
        /// </summary>
        /// <value>The alignment of paragraph.</value>
        /// <returns>returns a word paragraph alignment specifying the value of the paragraph alignment.</returns>
        public WdParagraphAlignment Alignment
        {
            get
            {
                // Returns the alignment enum as given, including values outside the named members.
                return this._alignment;
            }
        }

        /// <summary>
        /// Gets the outline level of the paragraph.
        /// </summary>
        /// <value>Specifies whether the paragraph body level text.</value>
        /// <returns>returns a Microsoft.Office.Interop.Word.WdOutlineLevel specifying the value of the body level of the character line.</returns>
        public WdOutlineLevel OutlineLevel
        {
            get
            {
                return this._outlineLevel;
            }
        }

        /// <summary>
        /// Gets the left indent for the paragraph.
        /// </summary>
        /// <value>The left indent for the paragraph.</value>
        /// <returns>returns the current left indent of the paragraph.</returns>
        public float LeftIndent
        {
            get
            {
                return this._leftIndent;
            }
        }

        /// <summary>
        /// Gets the right indent for the paragraph.
        /// </summary>
        /// <value>The right indent for the currect paragraph.</value>
        /// <returns>returns the right indent of the current paragraph.</returns>
        public float RightIndent
        {
            get
            {
                return this._rightIndent;
            }
        }

        /// <summary>
        /// Gets the SpecialPane for the paragraph.
        /// </summary>
        /// <value>The special Pane for the current paragraph.</value>
        /// <returns>returns the current special pane of the paragraph.</returns>
        public float SpecialPane
        {
            get
            {
                // Returns the special-pane value exactly as passed in.
                return this._specialpane;
            }
        }

        /// <summary>
        /// Gets the space before the paragraph.
        /// </summary>
        /// <value>The space before the paragraph.</value>
        /// <returns>returns the current space before the paragraph.</returns>
        public float SpaceBefore
        {
            get
            {
                return this._spaceBefore;
            }
        }

        /// <summary>
        /// Gets the space after the paragraph.
        /// </summary>
        /// <value>The space after the paragraph.</value>
        /// <returns>returns the current space after the paragraph.</returns>
        public float SpaceAfter
        {
            get
            {
                return this._spaceAfter;
            }
        }

        /// <summary>
        /// Gets the line spacing of the paragraph.
        /// </summary>
        /// <value>The line spacing of the paragraph.</value>
        /// <returns>returns the current line spacing of the paragraph.</returns>
        public float LineSpacing
        {
            get
            {
                // Line spacing is returned unchanged; whatever unit the caller used in the
                // constructor applies here too.
                return this._lineSpacing;
            }
        }
    }
}
