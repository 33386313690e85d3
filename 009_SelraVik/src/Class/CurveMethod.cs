/*
 * Choices of curve method: plain arbitrage, arbitrage-free, or a basic arbitrage-free variant.
 */
namespace SelraVik.Class
{
    public enum CurveMethod
    {
        PlainArbitrage,
        ArbitrageFree,
        ArbitrageFreeBasic
    }
}
