using System;

namespace Cyvivia.Common
{
	/// <summary>
	/// Class DampeningTimerTickEventArgs that is passed in CompositionTarget_Rendering. It contains currentValue.
	/// </summary>
	public class DampeningTimerTickEventArgs : EventArgs
	{
		/// <summary>
		/// The value is captured when the event is raised, so later steps do not change what a
		/// handler sees.
		/// </summary>
		private double _currentValue;

		/// <summary>
		/// Gets the current value.
		/// </summary>
		public double CurrentValue
		{
			get { return _currentValue; }
		}

		/// <summary>
		/// Instances are created once per frame in which at least one step changed the value.
		/// </summary>
		public DampeningTimerTickEventArgs(double currentValue)
        {
            _currentValue = currentValue;
        }
    }

    /// <summary>
    /// Event handler for DampeningTimer Tick event.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="Cyvivia.Common.DampeningTimerTickEventArgs"/> instance containing the event data.</param>
    public delegate void DampeningTimerTickEventHandler(object sender, DampeningTimerTickEventArgs e);
}
