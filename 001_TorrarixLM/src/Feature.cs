/*
 * Feature identifiers whose values are distinct single bits from 1 to 4096, so combined values
 * never overlap.
 */
namespace Torrarix.LM
{
    public enum Feature
    {
        ID_1 = 1,
        ID_2 = 2,
        ID_4 = 4,
        ID_8 = 8,
        ID_16 = 16,
        ID_32 = 32,
        ID_64 = 64,
        ID_128 = 128,
        SmartWord4TFS = 256,
        Siso4Tfs = 512,
        SmartExcel4TFS = 1024,
        SMARTOUTLOOK4TFS = 2048,
        VisioPresenter = 4096
    }
}
