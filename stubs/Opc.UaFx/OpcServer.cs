// Stands in for the OPC UA server library Opc.UaFx, which NuGet does not serve here and which is
// not rebuilt: it serves nothing, and only says on the console when it starts and stops.
using System;

namespace Opc.UaFx.Server
{
    public class OpcServer
    {
        readonly string endPoint;

        public OpcServer(string endPoint)
        {
            this.endPoint = endPoint;
        }

        public void Start()
        {
            Console.WriteLine("OPC UA server stand-in started at " + endPoint);
        }

        public void Stop()
        {
            Console.WriteLine("OPC UA server stand-in stopped at " + endPoint);
        }
    }
}
