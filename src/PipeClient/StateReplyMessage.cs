/*
 * Answers the agent's state query. The message carries no data and triggers no action, and its
 * reply is a freshly built StateRestoreMessage listing the open documents.
 */
using System;
using System.Xml;
using log4net;

namespace GarlaRen.PipeClient
{
    public class StateReplyMessage : AgentMessage
    {
        public StateReplyMessage(OfficeApplicationType type, XmlNode xml) : base(type) {
        }

        protected override bool isValid()
        {
            return true;
        }

        protected override void handleMessage(AgentPipeServer pipeServer)
        {
        }

        override public String getReply(AgentPipeServer pipeServer)
        {
            return AgentMessageBuilder.StateRestoreMessage(pipeServer.AgentConnection, pipeServer.AgentConnection.AppHandler);
        }
    }
}
