// Stand-in for Brarito.REDS.Framework: the message service contract that the kiosk services
// server exposes over .NET Remoting.
namespace Brarito.REDS.Framework
{
    public interface IMessageService
    {
        string Process(string message);
    }
}
