using System;

namespace EVLENO.Domain.ContentControl.Utils
{
    /// <summary>
    /// Size in points of a picture placed in a picture control: the image's pixels at 96 dpi,
    /// scaled down with its aspect kept so that it fits the text width and a page's height.
    /// </summary>
    public static class ContentControlImageDimension
    {
        private const float PointsPerPixel = 72f / 96f;
        private const float MaxWidth = 432f;
        private const float MaxHeight = 648f;

        public static float GetTargetHeight(int width, int height)
        {
            return height * PointsPerPixel * GetScale(width, height);
        }

        public static float GetTargetWidth(int width, int height)
        {
            return width * PointsPerPixel * GetScale(width, height);
        }

        private static float GetScale(int width, int height)
        {
            if (width <= 0 || height <= 0) return 1f;
            return Math.Min(1f, Math.Min(MaxWidth / (width * PointsPerPixel), MaxHeight / (height * PointsPerPixel)));
        }
    }
}
