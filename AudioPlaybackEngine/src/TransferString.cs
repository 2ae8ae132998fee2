/*
 * Log callback signature: message text, a forced flag, a colour code.
 */
namespace AudioPlaybackEngine
{
    public delegate void TransferString(string str, bool forced = false, int colorCode = 0);
}
