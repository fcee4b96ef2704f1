// Stands in for the NModbus library, which NuGet does not serve here: a small Modbus TCP master
// with only the members that the Modbus driver calls (function codes 1 to 4).
using System;
using System.IO;
using System.Net.Sockets;

namespace NModbus
{
    /// <summary>
    /// Only four read functions are declared here. The library's IModbusMaster also has write calls
    /// such as WriteSingleRegister and WriteMultipleRegisters, which this stub lacks.
    /// </summary>
    public interface IModbusMaster
    {
        bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
    }

    public class ModbusFactory
    {
        public IModbusMaster CreateMaster(TcpClient client)
        {
            return new ModbusTcpMaster(client);
        }
    }

    /// <summary>
    /// Sends each request with an MBAP header and waits for its reply. An exception reply, a reply
    /// that does not match, a closed connection or a silent device (2 s) throws.
    /// </summary>
    class ModbusTcpMaster : IModbusMaster
    {
        readonly TcpClient client;
        ushort transaction;

        public ModbusTcpMaster(TcpClient client)
        {
            this.client = client;
            client.ReceiveTimeout = 2000;
        }

        public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ToBits(Request(slaveAddress, 1, startAddress, numberOfPoints), numberOfPoints);
        }

        public bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ToBits(Request(slaveAddress, 2, startAddress, numberOfPoints), numberOfPoints);
        }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ToRegisters(Request(slaveAddress, 3, startAddress, numberOfPoints), numberOfPoints);
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ToRegisters(Request(slaveAddress, 4, startAddress, numberOfPoints), numberOfPoints);
        }

        static bool[] ToBits(byte[] data, int count)
        {
            bool[] bits = new bool[count];
            for (int i = 0; i < count; i++)
            {
                bits[i] = (data[i / 8] & (1 << (i % 8))) != 0;
            }
            return bits;
        }

        static ushort[] ToRegisters(byte[] data, int count)
        {
            ushort[] registers = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                registers[i] = (ushort)((data[2 * i] << 8) | data[2 * i + 1]);
            }
            return registers;
        }

        /// <summary>
        /// Returns the data bytes of the reply, after its byte count.
        /// </summary>
        byte[] Request(byte slaveAddress, byte function, ushort startAddress, ushort numberOfPoints)
        {
            NetworkStream stream = client.GetStream();
            ushort id = ++transaction;
            byte[] request =
            {
                (byte)(id >> 8), (byte)id, 0, 0, 0, 6, slaveAddress, function,
                (byte)(startAddress >> 8), (byte)startAddress, (byte)(numberOfPoints >> 8), (byte)numberOfPoints
            };
            stream.Write(request, 0, request.Length);

            byte[] header = ReadExactly(stream, 7);
            byte[] pdu = ReadExactly(stream, ((header[4] << 8) | header[5]) - 1);
            if (((header[0] << 8) | header[1]) != id || pdu.Length < 2)
                throw new IOException("Modbus reply does not match the request");
            // A Modbus exception reply throws IOException in this stub. The library throws its
            // SlaveException, which carries the exception code.
            if (pdu[0] == (function | 0x80))
                throw new IOException("Modbus exception " + pdu[1] + " for function " + function);
            if (pdu[0] != function || pdu[1] != pdu.Length - 2)
                throw new IOException("Modbus reply does not match the request");

            byte[] data = new byte[pdu[1]];
            Array.Copy(pdu, 2, data, 0, data.Length);
            return data;
        }

        static byte[] ReadExactly(NetworkStream stream, int count)
        {
            if (count < 0) throw new IOException("Modbus reply is malformed");
            byte[] buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int read = stream.Read(buffer, done, count - done);
                if (read == 0) throw new IOException("Modbus connection closed");
                done += read;
            }
            return buffer;
        }
    }
}
