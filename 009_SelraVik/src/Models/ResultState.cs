/*
 * Outcome codes: success, server error, no results, or other.
 */
namespace SelraVik.Models
{
    public enum ResultState
    {
        SUCCESS,
        SERVER_ERROR,
        NO_RESULTS,
        OTHERS
    }
}
