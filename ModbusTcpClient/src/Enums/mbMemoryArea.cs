/*
 * Modbus memory areas: coils, discrete inputs, input and holding registers.
 */
namespace ModbusTcpClient.Enums
{
	public enum mbMemoryArea
	{
		COIL					=0,
		DISCRETE_INPUT          =1,
		INPUT					=2,
		HOLDING					=3
    }
}
