namespace Brarito.KioskServices.ComponentModel
{
    /// <summary>
    /// How KioskServicesProxy reaches the kiosk services server: .NET Remoting (the default) or a
    /// REST form post.
    /// </summary>
    internal enum KioskServicesProtocol
    {
        Remoting,
        Rest
    }
}
