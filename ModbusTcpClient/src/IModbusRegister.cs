/*
 * Contract for a Modbus point: its area, address, length and run flag, plus setters that take a
 * value from a reply buffer or an object.
 */
using ModbusTcpClient.Enums;
using System;

namespace ModbusTcpClient
{
    public interface IModbusRegister
    {
        mbMemoryArea Arrea { get; set; }
        int Lenght { get; set; }
        ushort Address { get; set; }
        bool IsRunEnable { get; set; }
        void BuildStatus(Byte[] ReportFromDevice, int StartByte);
        void SetValue(object value);
    }
}
