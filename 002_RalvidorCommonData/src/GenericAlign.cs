/*
 * Alignment kinds: 0 to 3 in sequence, with Free set apart at 9.
 */
namespace Ralvidor.CommonData
{
    public enum GenericAlign
    {
        None    = 0,
        Left    = 1,
        Right   = 2,
        Special = 3,
        Free    = 9
    }
}
