/*
 * Flags for debug progression stages; All is -1, which sets every bit.
 */
using System;

[Flags]
public enum DebugProgression {
    Early = 1,
    Mid = 2,
    Late = 4,
    All = -1,
}
