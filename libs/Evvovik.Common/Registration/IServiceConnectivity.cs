namespace Evvovik.Registration
{
    /// <summary>
    /// Checks that services can be reached.
    /// </summary>
    public interface IServiceConnectivity
    {
    }
}
