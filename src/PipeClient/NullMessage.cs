/*
 * Stands for a message with no usable content: it always reports itself invalid and does nothing
 * when handled.
 */
using System;

namespace GarlaRen.PipeClient
{
    public class NullMessage : AgentMessage
    {
        public NullMessage(OfficeApplicationType type) : base(type)
        {
        }

        protected override bool isValid()
        {
            return false;
        }

        protected override void handleMessage(AgentPipeServer pipeServer)
        {
        }
    }
}
