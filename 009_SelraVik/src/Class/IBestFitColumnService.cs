/*
 * Internal contract with one parameterless void method, BestFitColumn.
 */
namespace SelraVik.Class
{
    interface IBestFitColumnService
    {
        void BestFitColumn();
    }
}
