/*
 * Deleted is 0 and therefore the default; Enabled at 10 leaves a gap after Hidden.
 */
namespace Ralvidor.CommonData
{
    public enum OccurrenceState
    {
        Deleted = 0,
        Hidden  = 1,
        Enabled = 10
    }
}
