/*
 * Serves as the base class for commands arriving from the agent over the pipe, and as the factory
 * that turns a received XML document into the matching subclass. createMessage looks for a message
 * element among the document's children and maps its type attribute onto AgentMessageTypeIn.
 * Anything it cannot map yields a NullMessage. Callers then pass the pipe server to
 * executeMessage, which runs handleMessage only when isValid is true, and to getReply, which
 * builds the text sent back.
 */
using System;
using System.Xml;
using log4net;

namespace GarlaRen.PipeClient
{
    public abstract class AgentMessage
    {
        public static ILog logger = LogManager.GetLogger(Loggers.LOGGER_DEFAULT);

        public OfficeApplicationType Application
        {
            get;
            private set;
        }

        protected AgentMessage(OfficeApplicationType type)
        {
            this.Application = type;
        }

        public static AgentMessage createMessage(XmlDocument xml)
        {
            if (xml != null)
            {
                if (xml.HasChildNodes)
                {
                    OfficeApplicationType appType = OfficeApplicationType.UNKNOWN;
                    AgentMessageTypeIn msgId = AgentMessageTypeIn.MSG_IN_UNKNOWN;
                    // Iterates only the document's own children (declaration, comments, root
                    // element), so only a root element named message is recognised. For example,
                    // <message type="MSG_IN_GET_STATE"/> yields a StateReplyMessage.
                    foreach (XmlNode child in xml.ChildNodes)
                    {
                        if ("message".Equals(child.Name))
                        {
                            XmlAttribute typeAttr = child.Attributes["type"];
                            if (typeAttr != null)
                            {
                                try
                                {
                                    // TryParse does not throw on failure; it sets msgId to the
                                    // enum's default value instead. The match is case-sensitive,
                                    // so the attribute must spell a member name exactly, such as
                                    // MSG_IN_CONFIGURE. A numeric string also parses, to the
                                    // member with that value.
                                    Enum.TryParse(typeAttr.Value, out msgId);
                                }
                                catch (ArgumentException)
                                {
                                    logger.Warn(string.Format("Cannot parse message type: {0}", typeAttr.Value));
                                }

                                switch (msgId)
                                {
                                    case AgentMessageTypeIn.MSG_IN_DIALOG_LOCK:
                                        return new LockDialogMessage(appType, child);
                                    case AgentMessageTypeIn.MSG_IN_MESSAGEBOX:
                                        return new ShowMessageBoxMessage(appType, child);
                                    case AgentMessageTypeIn.MSG_IN_CLOSEWINDOW:
                                        return new CloseDocumentMessage(appType, child);
                                    case AgentMessageTypeIn.MSG_IN_DIALOG_FILEUPDATED:
                                        return new FileUpdatedNotificationMessage(appType, child);
                                    case AgentMessageTypeIn.MSG_IN_OPENDOCUMENT:
                                        return new OpenDocumentMessage(appType, child);
                                    case AgentMessageTypeIn.MSG_IN_CONFIGURE:
                                        return new ConfigureMessage(appType, child);
                                    case AgentMessageTypeIn.MSG_IN_DIALOG_FILEUPDATED_UNMODIFIED:
                                        return new FileUnmodifiedUpdatedNotificationMessage(appType, child);
                                    case AgentMessageTypeIn.MSG_IN_DIALOG_ALERT_LOCKED:
                                        return new FileLockedAlertMessage(appType, child);
                                    case AgentMessageTypeIn.MSG_IN_GET_STATE:
                                        return new StateReplyMessage(appType, child);
                                    case AgentMessageTypeIn.MSG_IN_DEBUG_DATA:
                                        return new DebugDataMessage(appType, child);
                                    default:
                                        ///this is unrecognized type
                                        logger.Warn(string.Format("Unknown message type: {0}", msgId));
                                        // Breaking out of the switch leads to the warning and the
                                        // NullMessage at the end of the method.
                                        break;
                                }
                            }
                            else
                            {
                                logger.Warn("Missing message type");
                            }
                        }
                    }
                }
            }

            logger.Warn("Invalid message received");
            // A NullMessage is returned instead of null, so callers can always call executeMessage
            // and getReply on the result.
            return new NullMessage(OfficeApplicationType.UNKNOWN);
        }

        public void executeMessage(AgentPipeServer pipeServer)
        {
            // Invalid messages are skipped without any action; getReply still reports them as
            // NOT_VALID.
            if (this.isValid())
            {
                this.handleMessage(pipeServer);
            }
        }

        protected abstract void handleMessage(AgentPipeServer pipeServer);

        protected abstract Boolean isValid();

        public virtual String getReply(AgentPipeServer pipeServer)
        {
            // The default reply is the enum name, for example "OK" for a valid message.
            // DebugDataMessage overrides this to return its own payload.
            return this.isValid() ? MessageReply.OK.ToString() : MessageReply.NOT_VALID.ToString();
        }

        public virtual String messageOperationContext()
        {
            return "default_context";
        }
    }
}
