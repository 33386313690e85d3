/*
 * Unit-of-measure categories: mass/weight, volume, energy and power, plus DUMMY.
 */
namespace SelraVik.Models
{
    public enum UnitOfMeasureType
    {
        DUMMY,
        MASSWEIGHT,
        VOLUME,
        ENERGY,
        POWER
    }
}
