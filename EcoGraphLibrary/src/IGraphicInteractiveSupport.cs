using System;
using System.Windows.Forms;

namespace EcoGraphLibrary
{
    /*
     * Define the interactive support behaviors while interacting with the widget
     */
    internal interface IGraphicInteractiveSupport
    {
        /// <summary>
        /// Called for mouse events on the graph control.
        /// </summary>
        void PeMouseEventHandler(Object sender, MouseEventArgs e);
    }
}
