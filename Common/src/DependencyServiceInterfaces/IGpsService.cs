/*
 * Platform hook for reading the GPS state and opening its settings.
 */
namespace Common.DependencyServiceInterfaces
{
    public interface IGpsService
    {
        bool GpsStatus();
        bool OpenSettings();
    }
}
