using Microsoft.Office.Interop.Word;

namespace EVLENO.Utility
{
    /// <summary>
    /// Provides a container to retrieve the model Frame settings.
    /// </summary>
    public class CustomFrame
    {
        /// <summary>
        /// All frame values are readonly and fixed by the constructor.
        /// </summary>
        private readonly float _width;
        private readonly float _height;
        private readonly float _horizontalPosition;
        /// <summary>
        /// The relative-position enums tell what HorizontalPosition and VerticalPosition are
        /// measured from, so each number must be read together with its matching enum.
        /// </summary>
        private readonly WdRelativeHorizontalPosition _wdRelativeHorizontalPosition;
        private readonly float _horizontalDistanceFromText;
        private readonly float _verticalPosition;
        private readonly WdRelativeVerticalPosition _wdRelativeVerticalPosition;
        private readonly float _verticalDistanceFromText;
        /// <summary>
        /// LockAnchor and TextWrap are plain bools, so any tri-state value must be collapsed to
        /// true or false before construction.
        /// </summary>
        private readonly bool _lockAnchor;
        private readonly bool _textWrap;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomFrame"/> class.
        /// </summary>
        /// <param name="width">Width of the frame content.</param>
        /// <param name="height">Height of the frame content.</param>
        /// <param name="horizontalPosition">Horizontal Position of the frame.</param>
        /// <param name="wdRelativeHorizontalPosition">Relative horizontal position of the frame</param>
        /// <param name="horizontalDistanceFromText">Horizontal Distance from the text.</param>
        /// <param name="verticalPosition">Vertical Position of the frame.</param>
        /// <param name="wdRelativeVerticalPosition">Relative vertical position of the frame</param>
        /// <param name="verticalDistanceFromText">Vertical distance from the frame content.</param>
        /// <param name="lockAnchor">Value indicating whether lockanchor is enabled or not for the frame.</param>
        /// <param name="textWrap">Horizontal wrap settings for the frame content.</param>
        public CustomFrame(float width, float height, float horizontalPosition, WdRelativeHorizontalPosition wdRelativeHorizontalPosition,
                           float horizontalDistanceFromText, float verticalPosition, WdRelativeVerticalPosition wdRelativeVerticalPosition, 
                           float verticalDistanceFromText, bool lockAnchor, bool textWrap)
        {
            // Width, height and positions are copied without range checks; zero or negative sizes
            // are kept unchanged.
            this._width = width;
            this._height = height;
            this._horizontalPosition = horizontalPosition;
            this._wdRelativeHorizontalPosition = wdRelativeHorizontalPosition;
            this._horizontalDistanceFromText = horizontalDistanceFromText;
            this._verticalPosition = verticalPosition;
            this._wdRelativeVerticalPosition = wdRelativeVerticalPosition;
            this._verticalDistanceFromText = verticalDistanceFromText;
            this._lockAnchor = lockAnchor;
            this._textWrap = textWrap;
        }

        /// <summary>
        /// Gets the width of the frame.
        /// </summary>
        /// <value>The width of the frame.</value>
        /// <returns>returns the current width of the frame content.</returns>
        public float Width
        {
            get
            {
                return this._width;
            }
        }

        /// <summary>
        /// Gets the height of the frame.
        /// </summary>
        /// <value>The height of the frame.</value>
        /// <returns>returns the current height of the frame content.</returns>
        public float Height
        {
            get
            {
                return this._height;
            }
        }

        /// <summary>
        /// Gets the horizontal position of the frame.
        /// </summary>
        /// <value>The horizontal position of the frame.</value>
        /// <returns>returns the current horizontal position of the frame content.</returns>
        public float HorizontalPosition
        {
            get
            {
                // Read this value together with WdRelativeHorizontalPosition, since it only means
                // something relative to that reference.
                return this._horizontalPosition;
            }
        }

        /// <summary>
        /// Gets the relative horizontal position of the frame.
        /// </summary>
        /// <value> The relative horizontal position of the frame.</value>
        /// <returns>Returns current relative horizontal position of the frame.</returns>
        public WdRelativeHorizontalPosition WdRelativeHorizontalPosition
        {
            get
            {
                return this._wdRelativeHorizontalPosition;
            }
        }

        /// <summary>
        /// Gets the horizontal distance from text.
        /// </summary>
        /// <value>The horizontal distance from text.</value>
        /// <returns>returns the current horizontal distance from frame content.</returns>
        public float HorizontalDistanceFromText
        {
            get
            {
                return this._horizontalDistanceFromText;
            }
        }

        /// <summary>
        /// Gets the vertical position of the frame.
        /// </summary>
        /// <value>The vertical position of the frame.</value>
        /// <returns>returns the current vertical position of the frame content.</returns>
        public float VerticalPosition
        {
            get
            {
                // Read this value together with WdRelativeVerticalPosition.
                return this._verticalPosition;
            }
        }

        /// <summary>
        /// Gets the relative vertical position of the frame.
        /// <value>The relative vertical position of the frame.</value>
        /// </summary>
        /// <returns>Returns current relative vertical position of the frame.</returns>
        public WdRelativeVerticalPosition WdRelativeVerticalPosition
        {
            get
            {
                return this._wdRelativeVerticalPosition;
            }
        }

        /// <summary>
        /// Gets the vertical distance from text.
        /// </summary>
        /// <value>The vertical distance from text.</value>
        /// <returns>returns the current vertical distance from frame content.</returns>
        public float VerticalDistanceFromText
        {
            get
            {
                return this._verticalDistanceFromText;
            }
        }

        /// <summary>
        /// Gets the value indicating whether lockanchor is enabled or not for the frame.
        /// </summary>
        /// <value>A value indicating whether lockanchor is enabled or not for the frame.</value>
        /// <returns>returns the current lock anchor setting.</returns>
        public bool LockAnchor
        {
            get
            {
                return this._lockAnchor;
            }
        }

        /// <summary>
        /// Gets the horitonzal text wrap.
        /// </summary>
        /// <value>The text wrap.</value>
        /// <returns>returns the current horizontal wrap setting of the frame content.</returns>
        public bool TextWrap
        {
            get
            {
                // Returns the wrap flag given at construction.
                return this._textWrap;
            }
        }
    }
}
