/*
 * Keeps a byte buffer together with the server pipe stream it belongs to, as one object.
 */
using System;
using System.IO.Pipes;

namespace GarlaRen.PipeClient
{
    class AsyncPipeOperationData
    {
        public byte[] Buffer {get; set; }
        public NamedPipeServerStream Stream { get; set; }

        public AsyncPipeOperationData(byte[] buffer, NamedPipeServerStream stream)
        {
            Buffer = buffer;
            Stream = stream;
        }
    }
}
