namespace EVLENO.BaseWordAddIn.ImageData
{
    /// <summary>
    /// An image a hyperlink pattern is made from; the mapping panel passes it through.
    /// </summary>
    public class ImageData
    {
    }
}
