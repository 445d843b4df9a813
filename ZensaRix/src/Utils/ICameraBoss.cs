/*
 * Lists camera indexes asynchronously; GetCamera takes one such int and returns a capture for it.
 */
namespace ZensaRix.Utils
{
    public interface ICameraBoss
    {
        Task<IEnumerable<int>> ListCameras();

        ICameraCapture GetCamera(int i);
    }
}
