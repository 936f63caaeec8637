/*
 * Overlay contract exposing a settable Close action, null until something assigns it.
 */
using System;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    public interface IOverlayViewModel
    {
        Action Close { get; set; }
    }
}
