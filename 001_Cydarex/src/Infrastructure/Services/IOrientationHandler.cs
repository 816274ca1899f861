namespace Cydarex.Services
{
    /// <summary>
    /// Platform hook for locking orientation. IsPortrait can be read or assigned.
    /// </summary>
    public interface IOrientationHandler
    {
        void ForceLandscape();

        void ForcePortrait();

        bool IsPortrait { get; set; }
    }
}
