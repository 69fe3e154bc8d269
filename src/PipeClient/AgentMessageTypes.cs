/*
 * Enums for the pipe client's outgoing message kinds, incoming message kinds and two reply values.
 * No member has an explicit value, so each takes its position: ADDIN_LOADED is 0 and STATE_RESTORE
 * is 14. Inserting or reordering members renumbers the rest.
 */
namespace GarlaRen.PipeClient
{
    public enum AgentMessageTypeOut
    {
        ADDIN_LOADED,
        ADDIN_UNLOADED,
        FILE_OPENED,
        FILE_CLOSED,
        FILE_EDITED,
        FILE_SAVED,
        FILE_SAVED_AS,
        FILELOCK_REQUESTED,
        FILELOCK_ALWAYS,
        FILELOCK_IGNORED,
        FILELOCK_CANCELED,
        FILEUPDATE_OK,
        FILEUPDATE_IGNORED,
        DIALOG_CLOSED,
        STATE_RESTORE
    }

    public enum AgentMessageTypeIn
    {
        MSG_IN_UNKNOWN,
        MSG_IN_DIALOG_LOCK,
        MSG_IN_MESSAGEBOX,
        MSG_IN_CLOSEWINDOW,
        MSG_IN_DIALOG_FILEUPDATED,
        MSG_IN_OPENDOCUMENT,
        MSG_IN_CONFIGURE,
        MSG_IN_DIALOG_FILEUPDATED_UNMODIFIED,
        MSG_IN_DIALOG_ALERT_LOCKED,
        MSG_IN_GET_STATE,
        MSG_IN_DEBUG_DATA
    }

    public enum MessageReply
    {
        OK,
        NOT_VALID
    }
}
