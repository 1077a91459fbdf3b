/*
 * Wraps a single untyped value that callers can read and replace.
 */
namespace EVLENO.Adaptor
{
    public interface IDataElement
    {
        object Data { get; set; }
    }
}
