/*
 * Lists three automatic-deletion modes, numbered 0 to 2 in one byte.
 */
namespace Valnenix.digiDevice
{
    public enum AutoDeleteMode : byte { Oldest, Archived, Off }
}
