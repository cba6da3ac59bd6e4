/*
 * Reports the device idiom, and the platform name plus OS version string, from MAUI's DeviceInfo.
 */
using Microsoft.Maui.Devices;
using EvtaVex.Shared.Services;

namespace EvtaVex.Services
{
    public class FormFactor : IFormFactor
    {
        public string GetFormFactor() => DeviceInfo.Idiom.ToString();
        public string GetPlatform() => DeviceInfo.Platform.ToString() + " - " + DeviceInfo.VersionString;
    }
}
