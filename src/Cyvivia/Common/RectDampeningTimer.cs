using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;

namespace Cyvivia.Common
{
	/// <summary>
	/// Class that uses feather and spring like physics to smoothly animate values between two points (used to smooth camera animation)
	/// </summary>
	public class RectDampeningTimer
	{
		private EventHandler _OnRenderingLocDelegate; // needs to be saved as local variable (otherwise Stop does not work)
		
		private long _previousTicks;          // Stores the previous tick count as a constantly updated difference for animation speed.
		
		private long _ticksBetweenAnimations; // Represents DesiredTicksPerSecond as ticks instead of just seconds.

		// Default Values.
		private const double DefaultAttraction = 0.25;   // Represents the default attraction of the feather.
		private const double DefaultDampening = 0.26;    // Represents the default dampening force of the feather.
		private const double DefaultTerminalVelocity = 20; // Represents the default terminal velocity of the feather.
		private const double DefaultMinAnimationDelta = 0.5; // Represents the animations default delta amount, to trigger a stop.

		// Some flags to allow animations to be updated correctly.
		private bool _IsRunningFlag;      // Signifies the animation is running.
		/// <summary>
		/// This one flag covers both TerminalVelocity and AnimationMinDifference.
		/// UpdateMinAnimationDelta is empty, so in this class both values always stay as set, with
		/// defaults of 20 and 0.5.
		/// </summary>
		private bool _UpdateIntervalOnly; // Signifies TerminalVelocity or AnimationMinDifference was set manually.

		// Animation framework items.
		protected Rect _currentValue;     // _currentValue is modified by the controller during animation.
		protected double _currentWidthVelocity;  // _currentVelocity is modified by the controller during animation.
		protected double _currentHeightVelocity;  // _currentVelocity is modified by the controller during animation.
		protected Vector _currentPositionVelocity; // _currentVelocity is modified by the controller during animation.

		private Rect _startValue;
        private Rect _endValue;
        private double _attraction;
		private double _dampening;
		private double _terminalVelocity;
		private double _animationMinDifference;
        
        // Timer Control Items

        private int _desiredTicksPerSecond; // Also the animation the timer thinks it should be running at.
		
		event RectDampeningTimerTickEventHandler _Tick;
        event EventHandler _Completed;
		int _lastPassedTicksCount;

		#region Constructor

        //// -------------------------------------------------------------
        public RectDampeningTimer() // constructor
        {
            _attraction = DefaultAttraction;
            _dampening = DefaultDampening;

            // The setter is used here so that the tick interval is computed along with the rate.
            DesiredTicksPerSecond = 60;

			// The start rectangle has zero size; Start with the defaults grows it toward the 1 by
			// 1 end rectangle.
			_startValue = new Rect(0, 0, 0, 0);
			_endValue = new Rect(0, 0, 1, 1);

            _terminalVelocity = DefaultTerminalVelocity;
            _animationMinDifference = DefaultMinAnimationDelta;
            _UpdateIntervalOnly = false;
            _UpdateIntervalOnly = false;

			_currentValue = _startValue;
			_currentWidthVelocity = 0;
			_currentHeightVelocity = 0;
			_currentPositionVelocity = new Vector(0, 0);

            _IsRunningFlag = false;
            _OnRenderingLocDelegate = new EventHandler(OnRenderingTick);
        }

        #endregion Constructor

        #region Public Interface ////////////////////////////////////////

        /// <summary>
        /// Gets a value indicating whether the animation is started (Readonly).
        /// </summary>
        public bool IsStarted
        {
            get { return _IsRunningFlag; }
        }

        /// <summary>
        /// The Current Value of the Animation (Readonly).
        /// </summary>
        public Rect CurrentValue
        {
			get { return _currentValue; }
		}
        
		#region Start/EndValue

        /// <summary>
        /// Gets or sets the value at which to begin animating.
        /// </summary>
        public Rect StartValue
        {
            get { return _startValue; }
            set
            {
                _startValue = value;

                UpdateMinAnimationDelta();
            }
        }
        
		/// <summary>
        /// Gets or sets the value at which to end animating.
        /// </summary>
        public Rect EndValue
        {
            get { return _endValue; }
            set
            {
                _endValue = value;

                UpdateMinAnimationDelta();
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the attraction.
        /// </summary>
        public double Attraction
        {
            get { return _attraction; }
            set { _attraction = value; }
        }

        /// <summary>
        /// Gets or sets the dampening.
        /// </summary>
        public double Dampening
        {
            get { return _dampening; }
            set { _dampening = value; }
        }

        /// <summary>
        /// Gets or sets the terminal velocity.
        /// </summary>
        public double TerminalVelocity
        {
            get { return _terminalVelocity; }
            set
            {
                _terminalVelocity = value;
                _UpdateIntervalOnly = true;
            }
        }
        
        /// <summary>
        /// Gets or sets the animation minimum difference.
        /// </summary>
        public double AnimationMinDifference
        {
            get { return _animationMinDifference; }
            set
            {
                _animationMinDifference = value;
                _UpdateIntervalOnly = true;
            }
        }

        /// <summary>
        /// Gets or sets de the desired ticks per second.
        /// </summary>
        public int DesiredTicksPerSecond
        {
            get { return _desiredTicksPerSecond; }
            set
            {
                _desiredTicksPerSecond = value;

                if (_desiredTicksPerSecond > 0)
                {
					_ticksBetweenAnimations = (TimeSpan.TicksPerSecond / _desiredTicksPerSecond);
				}
            }
        }
        #region Events

        /// <summary>
        /// Occurs when [tick].
        /// </summary>
        public event RectDampeningTimerTickEventHandler Tick
        {
            add { _Tick = (RectDampeningTimerTickEventHandler)Delegate.Combine(_Tick, value); }
			remove { _Tick = (RectDampeningTimerTickEventHandler)Delegate.Remove(_Tick, value); }
		}

		/// <summary>
		/// Occurs when [completed].
		/// </summary>
		public event EventHandler Completed
		{
			add { _Completed = (EventHandler)Delegate.Combine(_Completed, value); }
			remove { _Completed = (EventHandler)Delegate.Remove(_Completed, value); }
		}

        #endregion Events

        //// -------------------------------------------------------------
        /// <summary>
        /// This method starts animating from the start value
        /// to the end value.
        /// </summary>
        public void Start()
        {
			_currentValue = _startValue;
			_currentWidthVelocity = 0;
			_currentHeightVelocity = 0;
			_currentPositionVelocity = new Vector(0, 0);

			_lastPassedTicksCount = 0;
			_previousTicks = 0;
			// Removed first, so a Start while running does not attach the handler twice.
			CompositionTarget.Rendering -= _OnRenderingLocDelegate;
			CompositionTarget.Rendering += _OnRenderingLocDelegate;

            _IsRunningFlag = true;
        }

        /// <summary>
        /// This method stops the animation, sets the current value
        /// to the end value and raises the Completed event.
        /// </summary>
        public void Stop()
        {
            if (!_IsRunningFlag)
                return;

            _currentValue = _endValue;

			CompositionTarget.Rendering -= _OnRenderingLocDelegate;

			_IsRunningFlag = false;

			if (_Completed != null)
			{
				_Completed(this, null);
			}
		}
        #endregion Public Interface ////////////////////////////////////

        #region Private Methods

		void OnRenderingTick(object sender, EventArgs e)
		{
			bool stopAnimation;

			// Required for calculation of animationCounts
			long currentTicks = DateTime.Now.Ticks;

			int animationCounts;

			if (_previousTicks == 0)
			{
				_previousTicks = currentTicks;
				animationCounts = 0;
			}
			else
			{
				if (_desiredTicksPerSecond <= 0)
					animationCounts = 1;
				else
					animationCounts = Convert.ToInt32((currentTicks - _previousTicks) / _ticksBetweenAnimations) - _lastPassedTicksCount;
			}
				
			// No step runs until a full interval has passed since the last counted step.
			if (animationCounts > 0) // Make sure the animation is ready to fire (i.e. MinimumInterval is met).
			{
				bool animationResult = DoAnimate(animationCounts, out stopAnimation);

				_lastPassedTicksCount += animationCounts;

				if (animationResult)
					OnTick(_currentValue);

				if (stopAnimation)
					Stop();
			}
		}

		protected bool DoAnimate(int animationsCount, out bool stopAnimation)
		{
			stopAnimation = false;

			bool animationResult = false;

			for (int i = 0; i < animationsCount; i++)
			{
				Point targetCenter, calculatedPositionInCenterUnits, currentCenter;
				Vector newVelocity;
				double calculatedWidthInCenterUnits, calculatedHeightInCenterUnits, newWidthVelocity, newHeightVelocity;

				// Position is animated on the rectangle centre, so changing the size keeps the
				// centre steady instead of pulling toward the top-left corner.
				targetCenter = new Point(_endValue.X + _endValue.Width / 2, _endValue.Y + _endValue.Height / 2);

				currentCenter = new Point(_currentValue.X + _currentValue.Width / 2, _currentValue.Y + _currentValue.Height / 2);

				animationResult = Animate(currentCenter, _currentPositionVelocity, targetCenter,
					_attraction, _dampening, _terminalVelocity,
					_animationMinDifference, _animationMinDifference,
					out calculatedPositionInCenterUnits, out newVelocity);

				// NOTE: Calculate new width and height based on the terminalVelocity instead of position velocity
				animationResult |= Animate(_currentValue.Width, _currentWidthVelocity, _endValue.Width,
					_attraction, _dampening, _terminalVelocity,
					_animationMinDifference, _animationMinDifference,
					out calculatedWidthInCenterUnits, out newWidthVelocity);

				animationResult |= Animate(_currentValue.Height, _currentHeightVelocity, _endValue.Height,
					_attraction, _dampening, _terminalVelocity,
					_animationMinDifference, _animationMinDifference,
					out calculatedHeightInCenterUnits, out newHeightVelocity);

				if (animationResult) // Only perform the animation on the rectangle, if we are meeting the minimum threshold.
				{
					// The size is floored at 0.01 so the rectangle never becomes zero or negative
					// size from an overshoot.
					if (calculatedWidthInCenterUnits < 0.01)
						calculatedWidthInCenterUnits = 0.01;

					if (calculatedHeightInCenterUnits < 0.01)
						calculatedHeightInCenterUnits = 0.01;

					// The rectangle is rebuilt from the new centre and size, so each corner is the
					// centre minus half the size.
					_currentValue = new Rect(calculatedPositionInCenterUnits.X - calculatedWidthInCenterUnits / 2,
						calculatedPositionInCenterUnits.Y - calculatedHeightInCenterUnits / 2,
						calculatedWidthInCenterUnits, calculatedHeightInCenterUnits);

					_currentPositionVelocity = newVelocity;
					_currentHeightVelocity = newHeightVelocity;
					_currentWidthVelocity = newWidthVelocity;
				}
				else // Halt the animation processing.
				{
					// The centre, width and height settled on this step are not written back, so
					// the value snaps to the end value only through Stop.
					stopAnimation = true;
					break; // don't continue the animation
				}
			}

			return animationResult;
		}

        /// <summary>
        /// Called [tick].
        /// </summary>
        /// <param name="currentValue">The current value.</param>
        protected void OnTick(Rect currentValue)
        {
            if (_Tick != null)
				_Tick(this, new RectDampeningTimerTickEventArgs(currentValue));
        }

        //// -------------------------------------------------------------
        /// <summary>
        /// Called when the start or end value is changed.
        /// </summary>
        private void UpdateMinAnimationDelta()
        {
        }
		
		//// -------------------------------------------------------------
		/// <summary>
		/// This method does the requested animation and uses the ref (pointer) values as
		/// its out result and current value and returns a bool to signify continue or not.
		/// </summary>
		/// <returns>A bool representing whether to continue animating or not.</returns>
		protected bool Animate(double currentValue, double currentVelocity, double targetValue, double attractionFator, double dampening, double terminalVelocity, double minValueDelta, double minVelocityDelta, out double newValue, out double newVelocity)
		{
			double delta = targetValue - currentValue;

			// Only perform animation if the current value is 
			// not within the minimum interval of the destination value
			if (Math.Abs(delta) > minValueDelta || Math.Abs(currentVelocity) > minVelocityDelta)
			{
				// Apply a dampening factor. Conincidentally acts as a 
				// slow down mechanism (i.e. deceleration)
				newVelocity = currentVelocity * (1 - dampening);

				// Apply attraction
				newVelocity = newVelocity + (delta * attractionFator);

				// Apply terminal velocity. In other words, do not allow the velocity (i.e. speed) of
				// to go faster than a certain double.
				if (newVelocity > terminalVelocity)
				{
					newVelocity = terminalVelocity;
				}
				else if (newVelocity < -terminalVelocity)
				{
					newVelocity = -terminalVelocity;
				}

				// Finally update the value
				newValue = currentValue + newVelocity;

				// if the velocity is equal to zero don't animate any more
				return (newVelocity != 0.0f);
			}
			else
			{
				newValue = targetValue;
				newVelocity = 0;

				return false;
			}
		}


		/// <summary>
		/// This method does the requested animation and uses the ref (pointer) values as
		/// its out result and current value and returns a bool to signify continue or not.
		/// </summary>
		/// <returns>A bool representing whether to continue animating or not.</returns>
		protected bool Animate(Point currentValue, Vector currentVelocity, Point targetValue, double attractionFator, double dampening, 
					double terminalVelocity, double minValueDelta, double minVelocityDelta, out Point newValue, out Vector newVelocity)
		{
			Vector delta = targetValue - currentValue;

			// Only perform animation if the current value is 
			// not within the minimum interval of the destination value
			if (Math.Abs(delta.Length) > minValueDelta || Math.Abs(currentVelocity.Length) > minVelocityDelta)
			{
				// Apply a dampening factor. Conincidentally acts as a 
				// slow down mechanism (i.e. deceleration)
				newVelocity = currentVelocity * (1 - dampening);

				// Apply attraction
				newVelocity = newVelocity + (delta * attractionFator);

				// Apply terminal velocity. In other words, do not allow the velocity (i.e. speed) of
				// to go faster than a certain double.
				// Calculate the vector that can travel 1 unit in the direction of the new velocity and then multiple the
				// distance moved in this direction with the TerminalVelocity
				newVelocity = newVelocity * ((Math.Abs(newVelocity.Length) > terminalVelocity) ? terminalVelocity / Math.Abs(newVelocity.Length) : 1);

				// Finally update the value
				newValue = currentValue + newVelocity;

				// if the velocity is equal to zero don't animate any more
				return (newVelocity.Length != 0.0f);
			}
			else
			{
				newValue = targetValue;
				newVelocity = new Vector(0, 0);

				return false;
			}
		}

		#endregion Private Methods
	}

	/// <summary>
	/// Class RectDampeningTimerTickEventArgs that is passed in CompositionTarget_Rendering. It contains currentValue.
	/// </summary>
	public class RectDampeningTimerTickEventArgs : EventArgs
	{
		private Rect _currentValue;

		/// <summary>
		/// Gets the current value.
		/// </summary>
		public Rect CurrentValue
		{
			get { return _currentValue; }
		}

		public RectDampeningTimerTickEventArgs(Rect currentValue)
		{
			_currentValue = currentValue;
		}
	}

	/// <summary>
	/// Event handler for RectDampeningTimer Tick event.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">The <see cref="Cyvivia.Common.RectDampeningTimerTickEventArgs"/> instance containing the event data.</param>
	public delegate void RectDampeningTimerTickEventHandler(object sender, RectDampeningTimerTickEventArgs e);
}
