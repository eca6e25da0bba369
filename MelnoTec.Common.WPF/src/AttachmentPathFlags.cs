/*
 * Bit flags for an icon layer; NoFilling keeps it from cutting earlier layers.
 */
using System;


[Flags]
internal enum AttachmentPathFlags
{
    None = 0,
    NoFilling = 1,
}
