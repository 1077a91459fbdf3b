/*
 * Contract for types that expose their name as a read-only string.
 */
namespace EVLENO.XSD
{
  public interface IName
  {
    string Name { get; }

  }
}
