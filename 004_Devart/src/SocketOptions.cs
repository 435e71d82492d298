using System;
using System.Net.Sockets;

/// <summary>
/// Socket keep alive tools.
/// </summary>
internal class SocketOptions
{
    /// <summary>
    /// Sets socket keep alive parameters.
    /// </summary>
    public static void SetKeepAlive(Socket s, int keepAliveTimeSec)
    {
        int on = 1; // part of parameter = true;

        // on — определяет включен сокет или выключен
        // keepAliveTimeSec — время в секундах отсутствия входящих данных, для отправки keepavlive пакета
        int time = keepAliveTimeSec > 2147483 ? int.MaxValue : keepAliveTimeSec * 1000;
        // interval — интервал между двумя TCP-сегментами
        int interval = 1000;

        // Three 32-bit values in machine byte order: the on flag, then idle time and probe
        // interval in milliseconds. Times over 2147483 s would overflow int after ×1000, so they
        // are clamped to int.MaxValue.
        byte[] inOptionValues = new byte[12];

        BitConverter.GetBytes(on).CopyTo(inOptionValues, 0);
        BitConverter.GetBytes(time).CopyTo(inOptionValues, 4);
        BitConverter.GetBytes(interval).CopyTo(inOptionValues, 8);

        try
        {
            s.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);
        }
        catch (NotImplementedException)
        {
            // Where the keep-alive IOControl is not implemented, only keep-alive itself is turned
            // on, with system default timings.
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
        }
    }
}
