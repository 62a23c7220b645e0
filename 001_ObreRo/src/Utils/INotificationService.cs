namespace ObreRo.Utils
{
    /// <summary>Platform service that shows a local notification (DependencyService).</summary>
    public interface INotificationService
    {
        void ShowNotification(string title, string message);
    }
}
