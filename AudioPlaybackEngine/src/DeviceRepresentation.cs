/*
 * Pairs a device identifier with a display name, which ToString returns for lists.
 */
using NAudio;
using NAudio.Wave;

namespace AudioPlaybackEngine
{
    public class DeviceRepresentation
    {
        public string FriendlyName { get; set; }
        public string Id { get; set; }

        public override string ToString()
        {
            return FriendlyName;
        }

    }
}
