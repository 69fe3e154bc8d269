/*
 * Enums for a document's save state and for the hosting Office program.
 */
namespace GarlaRen
{
    public enum DocumentStatus
    {
        STATUS_UNDEFINED,
        STATUS_SAVED,
        STATUS_EDITED
    }

    public enum OfficeApplicationType
    {
        UNKNOWN,
        WINWORD,
        EXCEL,
        POWERPOINT
    }
}
