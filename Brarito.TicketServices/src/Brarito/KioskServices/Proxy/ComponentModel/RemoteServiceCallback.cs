namespace Brarito.KioskServices.Proxy.ComponentModel
{
    /// <summary>
    /// This delegate is the remote service callback method signature.
    /// </summary>
    internal delegate void RemoteServiceCallback(IRemoteServiceResult result);

}
