/*
 * Combinable bit flags for opened file kinds; Unknown sets no bits.
 */
using System;

namespace Eco.View.ViewModel
{
    [Flags]
    public enum OpenFileType
    {
        Unknown = 0,
        Study = 1 << 0,
        Experiment = 1 << 1,
        Folder = 1 << 2,
        BaseSpace = 1 << 3
    }
}
