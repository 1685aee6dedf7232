/*
 * Заглушка библиотеки SAMPQuery (её нет в реестре пакетов).
 * Шлёт серверу игры UDP-запрос информации: "SAMP", четыре байта IPv4, порт (little-endian) и 'i'.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SAMPQuery
{
    public class SampQuery
    {
        private readonly string address;

        public SampQuery(string address)
        {
            this.address = address;
        }

        // Ответ сервера в байтах, или null, если ответа нет
        public byte[]? GetServerInfo()
        {
            try
            {
                int colon = address.LastIndexOf(':');
                ushort port = ushort.Parse(address[(colon + 1)..]);
                IPAddress ip = Dns.GetHostAddresses(address[..colon], AddressFamily.InterNetwork)[0];

                byte[] packet = new byte[11];
                Encoding.ASCII.GetBytes("SAMP").CopyTo(packet, 0);
                ip.GetAddressBytes().CopyTo(packet, 4);
                packet[8] = (byte)(port & 0xFF);
                packet[9] = (byte)(port >> 8);
                packet[10] = (byte)'i';

                using UdpClient client = new(AddressFamily.InterNetwork);
                client.Client.ReceiveTimeout = 1000;
                client.Send(packet, packet.Length, new IPEndPoint(ip, port));
                IPEndPoint? from = null;
                return client.Receive(ref from);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
