using Cyvivia.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Cyvivia.Controls
{
    /// <summary>
    /// Event handler definition for ViewboxChanged event
    /// </summary>
    public delegate void RectChangedEventHandler(object sender, ActualViewboxChangedEventArgs e);
}
