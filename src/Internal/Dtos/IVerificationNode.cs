namespace Calrora.Internal.Dtos
{
    /// <summary>
    /// One open-measurement verification script of an ad, read by the native side.
    /// </summary>
    public interface IVerificationNode
    {
    }
}
