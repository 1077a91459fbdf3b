/*
 * Declares a comparison callback over two EVLENO.XSD.Element values.
 */
namespace EVLENO.Domain.ContentControl.Word
{
    public delegate int SortFunction(EVLENO.XSD.Element element1, EVLENO.XSD.Element element2);
}
