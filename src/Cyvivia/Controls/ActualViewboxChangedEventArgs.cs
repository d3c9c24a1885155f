/*
 * Carries the previous and current actual viewbox for a change notification; both values are set
 * only by the constructor.
 */
using System.Windows;

namespace Cyvivia.Controls
{
    public class ActualViewboxChangedEventArgs : System.EventArgs
    {
        public Rect OldActualViewboxValue { get; private set; }
        public Rect NewActualViewboxValue { get; private set; }

        public ActualViewboxChangedEventArgs(Rect oldActualViewboxValue, Rect newActualViewboxValue)
        {
            this.OldActualViewboxValue = oldActualViewboxValue;
            this.NewActualViewboxValue = newActualViewboxValue;
        }
    }
}
