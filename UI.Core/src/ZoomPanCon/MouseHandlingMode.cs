/*
 * Enumerates mouse interaction states: none, rectangle dragging, panning, zooming and drag
 * zooming.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ZoomPanCon
{
    public enum MouseHandlingMode
    {
        None,
        DraggingRectangles,
        Panning,
        Zooming,
        DragZooming,
    }
}
