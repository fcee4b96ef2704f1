/*
 * Groups Modbus signals into one read request and performs that read against the owning device.
 * The constructor moves every signal that continues the run out of the caller's list and leaves
 * the rest there for later requests. It then sorts the taken signals by address and computes
 * Count. Read dispatches on the memory area taken from the first signal to one of four readers.
 * Each reader asks the device's MbMaster for the span from the first to the last address and hands
 * each signal the value at its offset. Any exception during a read flags the device for
 * reconnection.
 */
using ModbusTcpClient.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModbusTcpClient.Utilites
{
    public class mbSingleRequest
    {
        /// <summary>
        /// Supplies MbMaster, the slave ID and the reconnect flag.
        /// </summary>
        private Mb_Device PointerDevice;
        /// <summary>
        /// Area shared by every signal in the request, set from the first signal taken; it is null
        /// until then.
        /// </summary>
        private Nullable<mbMemoryArea> MemmoryArea
        {
            get
            {
                return memmoryArea;
            }

            set
            {
                memmoryArea = value;
            }
        }

        public List<IModbusRegister> Signals { get; set; }
        /// <summary>
        /// Address span from the first signal to the end of the last one, counting the last
        /// signal's Lenght.
        /// </summary>
        public uint Count { get; set; }
        /// <summary>
        /// Set by Read to the first signal's address before each read.
        /// </summary>
        public uint StartRegistrID { get; set; }

        private IModbusRegister FirstSignal
        {
            get
            {
                if(Signals.Count == 0)
                {
                    return null;
                }
                else return Signals[0];
            }
        }
        private IModbusRegister LastSignal
        {
            get
            {
                if (Signals.Count == 0)
                {
                    return null;
                }
                else return Signals[Signals.Count-1];
            }
        }
        private Nullable<mbMemoryArea> memmoryArea = null;

        /// <summary>
        /// Removing an item shrinks both the list and count, so i steps back to revisit the same
        /// index, which now holds the next item. A signal that does not fit stays in the list.
        /// Later signals can still join if they continue the run.
        /// </summary>
        public mbSingleRequest(List<IModbusRegister> signals, Mb_Device device)
        {
            Signals = new List<IModbusRegister>();
            PointerDevice = device;
            int count = signals.Count;
            for(int i = 0;i< count; i++)
            {
                if (signals.Count == 0) break;
                var sig = signals[i];
                // The first signal always joins and fixes the memory area for the request.
                if(FirstSignal == null )
                {
                    memmoryArea = sig.Arrea;
                    Signals.Add(sig);
                    signals.Remove(sig);
                    i--;
                    count--;
                    continue;
                }
                if (AddressSpaceIsValid(sig)) {
                    Signals.Add(sig);
                    signals.Remove(sig);
                    i--;
                    count--;
                }                    
            }

            // Sorting makes FirstSignal and LastSignal the lowest and highest addresses, which
            // Count and the readers rely on.
            Signals = Signals.OrderBy( o=> o.Address).ToList();
            // Example: signals at 10, 11 and 12, with the last one's Lenght 2, give (12 + 2) - 10
            // = 4.
            Count = (uint) ((LastSignal.Address + LastSignal.Lenght) - FirstSignal.Address);
        }

        /// <summary>
        /// A signal joins only if it is in the same area, at the current last address or one past
        /// it, and within 127 addresses of the first.
        /// </summary>
        private bool AddressSpaceIsValid(IModbusRegister signal)
        {
            bool result = false;
            var lastsignal = Signals[Signals.Count - 1];
            result = MemmoryArea == signal.Arrea;
            // The check is against the last signal added, so input in ascending address order
            // forms the longest runs. A duplicate address passes with a difference of 0.
            result &= (signal.Address - lastsignal.Address) <= 1 && signal.Address >= lastsignal.Address;

            var lenght = (signal.Address - FirstSignal.Address);

            // Example: with the first signal at 0, a signal at 127 joins (span 127), while one at
            // 128 does not.
            result &= lenght <= 127;

            return result;
        }
        /// <summary>
        /// Returns false without reading when there are no signals. Returns true after a read, or
        /// when the area matches no case, such as a null area.
        /// </summary>
        public bool Read()
        {
            try
            {
                if(Signals.Count <=0)
                {
                    return false;
                }
                StartRegistrID = Signals[0].Address;
                switch (MemmoryArea)
                {
                    case mbMemoryArea.COIL:
                        ReadAsCoils();
                        break;
                    case mbMemoryArea.DISCRETE_INPUT:
                        ReadAsDiscreteInputs();
                        break;
                    case mbMemoryArea.HOLDING:
                        ReadAsHoldingRegisters();
                        break;
                    case mbMemoryArea.INPUT:
                        ReadAsInputRegisters();
                        break;
                    default:
                        break;
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure, whether from the transport or from indexing the reply, sets
                // ReconnectRequest on the device and reports false instead of throwing.
                PointerDevice.ReconnectRequest = true;
                return false;
            }
        }

        /// <summary>
        /// Reads one block covering the first to last signal address. Example: signals at 10, 11,
        /// 11 and 12 give quantity 3, and the signal at 12 takes read[2]. Signals with duplicate
        /// addresses take the same element.
        /// </summary>
        private void ReadAsHoldingRegisters()
        {
            ushort firstReg = Signals[0].Address;
            ushort lastReg = Signals[Signals.Count - 1].Address;
            int quantity =lastReg - firstReg +1;

            var read = PointerDevice.MbMaster.ReadHoldingRegisters( (byte) PointerDevice.ID, firstReg, (ushort)quantity);
            // An empty reply leaves every signal's value unchanged.
            if(read.Length == 0)
            {  return; }
            for(int i = 0; i<Signals.Count; i++)
            {
                var sig = Signals[i];
                int offset = sig.Address - firstReg;
                // The element is passed as object, so the signal's SetValue decides how to
                // interpret it.
                sig.SetValue(read[offset]);                
            }
        }
        /// <summary>
        /// Same span and offset logic as ReadAsHoldingRegisters, using ReadInputRegisters.
        /// </summary>
        private void ReadAsInputRegisters()
        {
            ushort firstReg = Signals[0].Address;
            ushort lastReg = Signals[Signals.Count - 1].Address;
            int quantity = lastReg - firstReg + 1;

            var read = PointerDevice.MbMaster.ReadInputRegisters((byte)PointerDevice.ID, firstReg, (ushort)quantity);
            if (read.Length == 0)
            { return; }
            for (int i = 0; i < Signals.Count; i++)
            {
                var sig = Signals[i];
                int offset = sig.Address - firstReg;
                sig.SetValue(read[offset]);
            }
        }
        /// <summary>
        /// Same span and offset logic, using ReadCoils.
        /// </summary>
        private void ReadAsCoils()
        {
            ushort firstReg = Signals[0].Address;
            ushort lastReg = Signals[Signals.Count - 1].Address;
            int quantity = lastReg - firstReg + 1;

            var read = PointerDevice.MbMaster.ReadCoils((byte)PointerDevice.ID, firstReg, (ushort)quantity);
            if (read.Length == 0)
            { return; }
            for (int i = 0; i < Signals.Count; i++)
            {
                var sig = Signals[i];
                int offset = sig.Address - firstReg;
                sig.SetValue(read[offset]);
            }
        }
        /// <summary>
        /// Same span and offset logic, using ReadInputs for discrete inputs.
        /// </summary>
        private void ReadAsDiscreteInputs()
        {
            ushort firstReg = Signals[0].Address;
            ushort lastReg = Signals[Signals.Count - 1].Address;
            int quantity = lastReg - firstReg + 1;

            var read = PointerDevice.MbMaster.ReadInputs((byte)PointerDevice.ID, firstReg, (ushort)quantity);
            if (read.Length == 0)
            { return; }
            for (int i = 0; i < Signals.Count; i++)
            {
                var sig = Signals[i];
                int offset = sig.Address - firstReg;
                sig.SetValue(read[offset]);
            }
        }
    }
}
