/*
 * Internal contract that sets the mouse cursor from a single wait-or-not flag.
 */
namespace SelraVik.Class
{
    interface ICurrentWindowCustomService
    {
        void SetMouseCursor(bool isWait);
    }
}
