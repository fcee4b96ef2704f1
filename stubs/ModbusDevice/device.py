#!/usr/bin/python3
"""Stands in for a real Modbus TCP device: a pymodbus server on 127.0.0.1 at the port given on
the command line, answering any unit id, with 100 addresses in each area holding known values:
  coil i            on when i % 3 == 0
  discrete input i  on when i % 2 == 1
  input register i  1000 + i
  holding register i 2000 + i
Run it with Debian's python3 (package python3-pymodbus): /usr/bin/python3 device.py 5020
"""
import sys

from pymodbus.datastore import ModbusSequentialDataBlock, ModbusServerContext, ModbusSlaveContext
from pymodbus.server import StartTcpServer

port = int(sys.argv[1]) if len(sys.argv) > 1 else 5020
store = ModbusSlaveContext(
    co=ModbusSequentialDataBlock(0, [i % 3 == 0 for i in range(100)]),
    di=ModbusSequentialDataBlock(0, [i % 2 == 1 for i in range(100)]),
    ir=ModbusSequentialDataBlock(0, [1000 + i for i in range(100)]),
    hr=ModbusSequentialDataBlock(0, [2000 + i for i in range(100)]),
    zero_mode=True,
)
print("Modbus device stand-in on 127.0.0.1:%d" % port, flush=True)
StartTcpServer(context=ModbusServerContext(slaves=store, single=True), address=("127.0.0.1", port))
