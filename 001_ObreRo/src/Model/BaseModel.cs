namespace ObreRo.Model
{
    /// <summary>Outcome of a device lookup (location, address).</summary>
    public enum Status
    {
        Unknown,
        NoInternet,
        Failed,
        Denied,
        Disabled,
        Success,
        FeatureNotEnabled,
        FeatureNotSupported,
        PermissionException
    }

    /// <summary>A lookup result with its outcome; Data is null unless Status is Success.</summary>
    public class BaseModel<T>
    {
        public T Data { get; set; }
        public Status Status { get; set; }
    }
}
