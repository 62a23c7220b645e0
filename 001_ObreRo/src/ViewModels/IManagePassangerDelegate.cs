using System.Threading.Tasks;

namespace ObreRo.ViewModels
{
    /// <summary>
    /// What ManagePassangerPage does for ManagePassangerViewModel: send the driver to login.
    /// </summary>
    public interface IManagePassangerDelegate
    {
        Task NavigateToLogin();
    }
}
