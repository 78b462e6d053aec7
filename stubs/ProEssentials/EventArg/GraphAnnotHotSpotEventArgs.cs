// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
using System;

namespace Gigasoft.ProEssentials.EventArg
{
    public class GraphAnnotHotSpotEventArgs : EventArgs
    {
        public int AnnotationIndex { get; }
    }
}
