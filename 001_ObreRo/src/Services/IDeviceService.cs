using System.Threading.Tasks;

namespace ObreRo.Services
{
    /// <summary>Platform service: an identifier of the device (null when not allowed).</summary>
    public interface IDeviceService
    {
        Task<string> GetIdentifier();
    }
}
