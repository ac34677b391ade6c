/*
 * Byte codes for the five project files, numbered from 0, one below the matching ProjectType
 * members, which start after Unknown.
 */
namespace Garlatix.AuthoringService.Pipe
{

    public enum ProjectFileType :
        byte
    {
        Sources,
        Programs,
        Schedules,
        Devices,
        Selectors,
    }

}
