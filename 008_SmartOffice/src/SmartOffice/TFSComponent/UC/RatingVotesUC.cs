using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SmartOffice.TFSComponent.UC
{
    /// <summary>
    /// Bar chart of the feedback votes: one bar per rating label, as long as the label's vote count.
    /// </summary>
    public class RatingVotesUC : UserControl
    {
        private const int RowHeight = 22;
        private const int LabelWidth = 110;
        private List<int> _dataPoints = new List<int>();

        public RatingVotesUC()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
        }

        /// <summary>
        /// The rating labels, in the order of the data points.
        /// </summary>
        public List<string> Rating { get; set; }

        /// <summary>
        /// Read-only view; change the points through SetDataPoints.
        /// </summary>
        public IReadOnlyList<int> DataPoints => _dataPoints;

        public void SetDataPoints(List<int> dataPoints)
        {
            _dataPoints = dataPoints ?? new List<int>();
            Invalidate();
        }

        public void ClearChartDataPoints()
        {
            _dataPoints = new List<int>();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Rating == null) return;

            // Starting at 1 avoids division by zero, and all-zero counts draw no bars. Counts 2
            // and 8 with 200 px give bars of 50 and 200.
            var max = 1;
            foreach (var count in _dataPoints) max = count > max ? count : max;
            // 40 px on the right are kept for the count text. A narrow control draws zero-width
            // bars.
            var barSpace = ClientSize.Width - LabelWidth - 40;
            for (var i = 0; i < Rating.Count; i++)
            {
                var top = i * RowHeight + 4;
                // Labels without a data point show 0, and points beyond the last label are not
                // drawn.
                var count = i < _dataPoints.Count ? _dataPoints[i] : 0;
                e.Graphics.DrawString(Rating[i], Font, Brushes.Black, 2, top);
                var width = barSpace > 0 ? barSpace * count / max : 0;
                e.Graphics.FillRectangle(Brushes.SteelBlue, LabelWidth, top, width, RowHeight - 8);
                e.Graphics.DrawString(count.ToString(), Font, Brushes.Black, LabelWidth + width + 4, top);
            }
        }
    }
}
