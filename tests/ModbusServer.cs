/*
 * Runs a Modbus TCP responder on loopback whose answers are computed by Value from the function
 * code and address. The tests call Value themselves to know what a signal should read. The
 * constructor binds a listener and starts a background accept thread, which starts one background
 * thread per client. Dispose stops the listener and closes each accepted client, which ends those
 * threads through the exceptions they catch.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// A small Modbus TCP server on 127.0.0.1 for the tests (function codes 1 to 4, addresses 0 to
    /// 99; any other address gets exception 2). Coil i is on when i % 3 == 0, discrete input i
    /// when i % 2 == 1; input register i holds 1000 + i, holding register i 2000 + i.
    /// </summary>
    public sealed class ModbusServer : IDisposable
    {
        readonly TcpListener listener;
        /// <summary>
        /// Kept so Dispose can close open connections. It is locked because Accept adds to it from
        /// its own thread.
        /// </summary>
        readonly List<TcpClient> clients = new List<TcpClient>();
        public readonly int Port;

        public ModbusServer()
        {
            // Project files read the port as an Int16, so the port stays below 32768.
            for (Port = 20000 + new Random().Next(10000); ; Port++)
            {
                // A port in use throws SocketException, and the loop moves on to the next port.
                try
                {
                    listener = new TcpListener(IPAddress.Loopback, Port);
                    listener.Start();
                    break;
                }
                catch (SocketException) { }
            }
            // Background threads do not keep the test process alive if Dispose is never reached.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public static int Value(int function, int address)
        {
            // Function 1 reads coils, 2 discrete inputs and 4 input registers. Any other code,
            // such as 3 for holding registers, gives 2000 + address. For example, Value(4, 5) is
            // 1005 and Value(1, 3) is 1.
            switch (function)
            {
                case 1: return address % 3 == 0 ? 1 : 0;
                case 2: return address % 2;
                case 4: return 1000 + address;
                default: return 2000 + address;
            }
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients) clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        static void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] request = new byte[12];
                while (true)
                {
                    // Every request is taken as 12 bytes: the 7-byte header and a 5-byte read. The
                    // loop gathers partial reads, and a read of 0 bytes means the client closed.
                    for (int done = 0; done < 12;)
                    {
                        int read = stream.Read(request, done, 12 - done);
                        if (read == 0) return;
                        done += read;
                    }
                    // Byte 6 is the unit id and byte 7 the function. Bytes 8-9 hold the start and
                    // 10-11 the count, both big-endian.
                    int function = request[7];
                    int start = (request[8] << 8) | request[9];
                    int count = (request[10] << 8) | request[11];
                    List<byte> pdu = new List<byte> { (byte)function };
                    // A read past address 99 gets an exception reply: function | 0x80 with code 2.
                    // For example, start 150 with count 1 gives 151 > 100.
                    if (start + count > 100)
                    {
                        pdu[0] |= 0x80;
                        pdu.Add(2);
                    }
                    else if (function <= 2)
                    {
                        // Bits are packed low bit first, eight per byte, with bit i at position i
                        // % 8. For example, count 5 takes (5 + 7) / 8 = 1 byte.
                        byte[] bits = new byte[(count + 7) / 8];
                        for (int i = 0; i < count; i++)
                            bits[i / 8] |= (byte)(Value(function, start + i) << (i % 8));
                        pdu.Add((byte)bits.Length);
                        pdu.AddRange(bits);
                    }
                    else
                    {
                        // Registers go out big-endian, two bytes each; 1005 becomes 0x03, 0xED.
                        pdu.Add((byte)(2 * count));
                        for (int i = 0; i < count; i++)
                        {
                            int value = Value(function, start + i);
                            pdu.Add((byte)(value >> 8));
                            pdu.Add((byte)value);
                        }
                    }
                    // Echoes the transaction id and writes protocol id 0. The length counts the
                    // unit id plus the PDU, and the unit id is echoed last.
                    List<byte> reply = new List<byte> { request[0], request[1], 0, 0, 0, (byte)(pdu.Count + 1), request[6] };
                    reply.AddRange(pdu);
                    stream.Write(reply.ToArray(), 0, reply.Count);
                }
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients) clients.ForEach(c => c.Close());
        }
    }
}
