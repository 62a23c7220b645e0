namespace ObreRo
{
    /// <summary>
    /// Implemented by the platform head (DependencyService) to close the app.
    /// </summary>
    public interface IFinishApp
    {
        void FinishKDApp();
    }
}
