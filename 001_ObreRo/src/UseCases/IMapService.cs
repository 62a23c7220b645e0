namespace ObreRo.UseCases
{
    /// <summary>Platform service that opens an outside map app at a place (DependencyService).</summary>
    public interface IMapService
    {
        void OpenMap(double latitude, double longitude, string name);
        void OpenMapOnApple(double latitude, double longitude, string name);
    }
}
