/*
 * Declares a platform check that reports whether a network connection exists.
 */
namespace TodoXaml
{
    public interface IConnectionService
    {
        bool IsConnected();
    }
}
