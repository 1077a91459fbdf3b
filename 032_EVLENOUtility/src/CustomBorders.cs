using Microsoft.Office.Interop.Word;

namespace EVLENO.Utility
{
    /// <summary>
    /// Provides a container to retrieve the current borders informations.
    /// </summary>
    public class CustomBorders
    {
        /// <summary>
        /// Each side of the border has its own color, style and width, so the four sides can
        /// differ.
        /// </summary>
        private readonly WdColor _topColor;
        private readonly WdLineStyle _topLineStyle;
        private readonly WdLineWidth _topLineWidth;
        private readonly WdColor _leftColor;
        private readonly WdLineStyle _leftLineStyle;
        private readonly WdLineWidth _leftLineWidth;
        private readonly WdColor _rightColor;
        private readonly WdLineStyle _rightLineStyle;
        private readonly WdLineWidth _rightLineWidth;
        private readonly WdColor _bottomColor;
        private readonly WdLineStyle _bottomLineStyle;
        private readonly WdLineWidth _bottomLineWidth;
        /// <summary>
        /// The distances are stored as int, so callers working with fractional measurements must
        /// round before constructing.
        /// </summary>
        private readonly int _distanceFromLeft;
        private readonly int _distanceFromRight;
        private readonly int _distanceFromTop;
        private readonly int _distanceFromBottom;
        /// <summary>
        /// The shadow flag is a real bool here, unlike the int effect flags in CustomFont.
        /// </summary>
        private readonly bool _isShadow;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomBorders"/> class.
        /// </summary>
        /// <param name="topColor">Color of the top cell boder.</param>
        /// <param name="topLineStyle">Top cell border line style.</param>
        /// <param name="topLineWidth">Top cell border line width.</param>
        /// <param name="leftColor">Color of the left cell border.</param>
        /// <param name="leftLineStyle">Left cell border line style.</param>
        /// <param name="leftLineWidth">Left cell border linen width.</param>
        /// <param name="rightColor">Color of the right cell border.</param>
        /// <param name="rightLineStyle">Right cell border line style.</param>
        /// <param name="rightLineWidth">Right cell border line width.</param>
        /// <param name="bottomColor">Bottom color of the cell border.</param>
        /// <param name="bottomLineStyle">Bottom cell border line style.</param>
        /// <param name="bottomLineWidth">Bottom cell border line width.</param>
        /// <param name="distanceFromLeft">distancefromleft of borders.</param>
        /// <param name="distanceFromRight">distancefromright of borders.</param>
        /// <param name="distanceFromTop">distancefromtop of borders.</param>
        /// <param name="distanceFromBottom">distancefrombottom of borders.</param>
        /// <param name="isShadow">Value indicating whether the borders have the shadow effect or not</param>
        public CustomBorders(WdColor topColor, WdLineStyle topLineStyle, WdLineWidth topLineWidth, WdColor leftColor, WdLineStyle leftLineStyle, 
                             WdLineWidth leftLineWidth, WdColor rightColor, WdLineStyle rightLineStyle, WdLineWidth rightLineWidth, WdColor bottomColor, WdLineStyle bottomLineStyle,
                             WdLineWidth bottomLineWidth, int distanceFromLeft, int distanceFromRight, int distanceFromTop, int distanceFromBottom, bool isShadow)
        {
            // The assignments follow parameter order top, left, right, bottom; calls with many
            // positional enums of the same type are easy to misorder, and the compiler will not
            // catch a swap between sides.
            this._topColor = topColor;
            this._topLineStyle = topLineStyle;
            this._topLineWidth = topLineWidth;
            this._leftColor = leftColor;
            this._leftLineStyle = leftLineStyle;
            this._leftLineWidth = leftLineWidth;
            this._rightColor = rightColor;
            this._rightLineStyle = rightLineStyle;
            this._rightLineWidth = rightLineWidth;
            this._bottomColor = bottomColor;
            this._bottomLineStyle = bottomLineStyle;
            this._bottomLineWidth = bottomLineWidth;
            // The distances are taken as given, with no check for negative values.
            this._distanceFromLeft = distanceFromLeft;
            this._distanceFromRight = distanceFromRight;
            this._distanceFromTop = distanceFromTop;
            this._distanceFromBottom = distanceFromBottom;
            this._isShadow = isShadow;
        }

        /// <summary>
        /// Gets the color of the top border.
        /// </summary>
        /// <value>The color of the top border.</value>
        /// <returns>returns the color of the top border.</returns>
        public WdColor TopColor
        {
            get
            {
                // Returns the stored color unchanged.
                return this._topColor;
            }
        }

        /// <summary>
        /// Gets the top border line style.
        /// </summary>
        /// <value>The top border line style.</value>
        /// <returns>returns the top border line style</returns>
        public WdLineStyle TopLineStyle
        {
            get
            {
                return this._topLineStyle;
            }
        }

        /// <summary>
        /// Gets the top border line width.
        /// </summary>
        /// <value>The top border line width.</value>
        /// <returns>returns the top border line width.</returns>
        public WdLineWidth TopLineWidth
        {
            get
            {
                return this._topLineWidth;
            }
        }

        /// <summary>
        /// Gets the color of the left border.
        /// </summary>
        /// <value>The color of the left border.</value>
        /// <returns>returns the left border color</returns>
        public WdColor LeftColor
        {
            get
            {
                return this._leftColor;
            }
        }

        /// <summary>
        /// Gets the left border line style.
        /// </summary>
        /// <value>The left border line style.</value>
        /// <returns>returns the left border line style</returns>
        public WdLineStyle LeftLineStyle
        {
            get
            {
                return this._leftLineStyle;
            }
        }

        /// <summary>
        /// Gets the left border line width.
        /// </summary>
        /// <value>The left border line width.</value>
        /// <returns>returns the current left border line width.</returns>
        public WdLineWidth LeftLineWidth
        {
            get
            {
                return this._leftLineWidth;
            }
        }

        /// <summary>
        /// Gets the color of the right border.
        /// </summary>
        /// <value>The color of the right border.</value>
        /// <returns>returns right border colorof the cell border.</returns>
        public WdColor RightColor
        {
            get
            {
                return this._rightColor;
            }
        }

        /// <summary>
        /// Gets the right border line style.
        /// </summary>
        /// <value>The right border line style.</value>
        /// <returns>returns the current right border line style.</returns>
        public WdLineStyle RightLineStyle
        {
            get
            {
                return this._rightLineStyle;
            }
        }

        /// <summary>
        /// Gets the right border line width.
        /// </summary>
        /// <value>The right border line width.</value>
        /// <returns>returns the current right border line width of the cell border.</returns>
        public WdLineWidth RightLineWidth
        {
            get
            {
                return this._rightLineWidth;
            }
        }

        /// <summary>
        /// Gets the color of the bottom border.
        /// </summary>
        /// <value>The color of the bottom border.</value>
        /// <returns>returns the bottom border color of the cell border.</returns>
        public WdColor BottomColor
        {
            get
            {
                return this._bottomColor;
            }
        }

        /// <summary>
        /// Gets the bottom border line style.
        /// </summary>
        /// <value>The bottom border line style.</value>
        /// <returns>returns the bottom border line style.</returns>
        public WdLineStyle BottomLineStyle
        {
            get
            {
                return this._bottomLineStyle;
            }
        }

        /// <summary>
        /// Gets the bottom border line width.
        /// </summary>
        /// <value>The bottom border line width.</value>
        /// <returns>returns the bottom border line width of the current cell border.</returns>
        public WdLineWidth BottomLineWidth
        {
            get
            {
                return this._bottomLineWidth;
            }
        }

        /// <summary>
        /// Gets the distancefromleft of borders.
        /// </summary>
        /// <value>The distancefromleft of borders.</value>
        /// <returns>returns the distancefromleft of the borders.</returns>
        public int DistanceFromLeft
        {
            get
            {
                // Returns the left distance as stored.
                return this._distanceFromLeft;
            }
        }

        /// <summary>
        /// Gets the distancefromright of borders.
        /// </summary>
        /// <value>The distancefromright of borders.</value>
        /// <returns>returns the distancefromright of the borders.</returns>
        public int DistanceFromRight
        {
            get
            {
                return this._distanceFromRight;
            }
        }

        /// <summary>
        /// Gets the distancefromtop of borders.
        /// </summary>
        /// <value>The distancefromtop of borders.</value>
        /// <returns>returns the distancefromtop of the borders.</returns>
        public int DistanceFromTop
        {
            get
            {
                return this._distanceFromTop;
            }
        }

        /// <summary>
        /// Gets the distancefrombottom of borders.
        /// </summary>
        /// <value>The distancefrombottom of borders.</value>
        /// <returns>returns the distancefrombottom of the borders.</returns>
        public int DistanceFromBottom
        {
            get
            {
                return this._distanceFromBottom;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the borders have the shadow effect or not.
        /// </summary>
        /// <value><c>true</c> if borders have shadow effect; otherwise, <c>false</c>.</value>
        /// <returns>returns a value indicating whether the borders have the shadow effect or not.</returns>
        public bool IsShadow
        {
            get
            {
                // Returns the shadow flag given at construction.
                return this._isShadow;
            }
        }

    }
}
