/*
 * Data type codes for Modbus register values, WORD through REAL.
 */
namespace ModbusTcpClient.Enums
{
	public enum ModbusRegisterTypes
	{
		WORD    =2,
		DWORD   =3,
		INT16   =4,
		INT32   =5,
		REAL    =6
    }
}
