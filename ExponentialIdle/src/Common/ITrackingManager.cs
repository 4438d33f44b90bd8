/*
 * Declares a synchronous HasAsked check and an awaitable Ask operation.
 */
using System.Threading.Tasks;

namespace ExponentialIdle.Common
{
    public interface ITrackingManager
    {
        bool HasAsked();
        Task Ask();
    }
}
