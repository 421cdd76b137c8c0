/*
 * Adds an abstract Validate check to the runtime device for concrete device types.
 */
namespace Velsavo.Devices
{
    public abstract class ValidatableDeviceBase : RuntimeDevice
    {
        public abstract bool Validate();
    }
}
