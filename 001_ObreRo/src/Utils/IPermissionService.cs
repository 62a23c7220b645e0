using System.Threading.Tasks;

namespace ObreRo.Utils
{
    /// <summary>Platform service for the camera permission (DependencyService).</summary>
    public interface IPermissionService
    {
        Task<bool> CheckCameraPermissionAsync();
        Task<bool> RequestCameraPermissionAsync();
    }
}
