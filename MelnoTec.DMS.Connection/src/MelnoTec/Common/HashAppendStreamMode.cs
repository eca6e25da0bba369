/*
 * Two modes, AddHash and ReadHash; no behavior is defined here.
 */
using System.Diagnostics.CodeAnalysis;

namespace MelnoTec.Common;

enum HashAppendStreamMode
{
    AddHash,
    ReadHash
}
