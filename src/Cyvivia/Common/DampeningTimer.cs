using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Cyvivia.Common
{
	/// <summary>
	/// Class that uses feather and spring like physics to smoothly animate values between two points (used to smooth camera animation)
	/// </summary>
	public class DampeningTimer
	{
		/// <summary>
		/// The same delegate instance must be used for both += and -= on
		/// CompositionTarget.Rendering; a fresh delegate built from the same method would be a
		/// different object and could leave the handler attached.
		/// </summary>
		private EventHandler _OnRenderingLocDelegate; // needs to be saved as local variable (otherwise Stop does not work)

		private long _previousTicks;          // Stores the previous tick count as a constantly updated difference for animation speed.

		private long _ticksBetweenAnimations; // Represents DesiredTicksPerSecond as ticks instead of just seconds.

		// Default Values.
		private const double DefaultAttraction = 0.25;   // Represents the default attraction of the feather.
		private const double DefaultDampening = 0.26;    // Represents the default dampening force of the feather.
		private const double DefaultTerminalVelocity = 20; // Represents the default terminal velocity of the feather.
		private const double DefaultMinAnimationDelta = 0.5; // Represents the animations default delta amount, to trigger a stop.

		// Some flags to allow animations to be updated correctly.
		private bool _IsRunningFlag;      // Signifies the timer is running
		private bool _UpdateIntervalOnly; // Signifies AnimationMinDifference was set manually and is not reevaluated on update.
		private bool _UpdateTerminalVelocityOnly; // Signifies TerminalVelocity was set manually and is not reevaluated on update.

		// Animation framework items.
		protected double _currentValue;     // _currentValue is modified by the controller during animation.
		protected double _currentVelocity;  // _currentVelocity is modified by the controller during animation.

	private double _startValue;
        private double _endValue;
        private double _attraction;
		private double _dampening;
		private double _terminalVelocity;
		private double _animationMinDifference;
        
        // Timer Control Items

        private int _desiredTicksPerSecond; // Also the animation the timer thinks it should be running at.
		
		event DampeningTimerTickEventHandler _Tick;
        event EventHandler _Completed;
		int _lastPassedTicksCount;

		#region Constructor

        //// -------------------------------------------------------------
        public DampeningTimer() // constructor
        {
            _attraction = DefaultAttraction;
            _dampening = DefaultDampening;

            DesiredTicksPerSecond = 60;

            _startValue = 0;
            _endValue = 1;
            _terminalVelocity = DefaultTerminalVelocity;
            _animationMinDifference = DefaultMinAnimationDelta;
            _UpdateIntervalOnly = false;
            _UpdateTerminalVelocityOnly = false;

            _currentValue = 0;
            _currentVelocity = 0;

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
        public double CurrentValue
        {
			get { return _currentValue; }
		}

        /// <summary>
        /// The Current Velocity of the Animation (Readonly).
        /// </summary>
        public double CurrentVelocity
        {
			get { return _currentVelocity; }
		}

		#region Start/EndValue

        /// <summary>
        /// Gets or sets the value at which to begin animating.
        /// </summary>
        public double StartValue
        {
            get { return _startValue; }
            set
            {
                _startValue = value;

                // The start value must be set before Start, because Start copies it into the
                // current value.
                UpdateMinAnimationDelta(); // this method handles IntervalOnly internally
            }
        }
        
		/// <summary>
        /// Gets or sets the value at which to end animating.
        /// </summary>
        public double EndValue
        {
            get { return _endValue; }
            set
            {
                _endValue = value;

                UpdateMinAnimationDelta(); // this method handles IntervalOnly internally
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
                _UpdateTerminalVelocityOnly = true;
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
					// One second is 10,000,000 ticks of 100 ns, so 60 per second gives 166666
					// ticks (integer division). A zero or negative rate keeps the previous
					// interval.
					_ticksBetweenAnimations = (TimeSpan.TicksPerSecond / _desiredTicksPerSecond);
				}
            }
        }
        #region Events

        /// <summary>
        /// Occurs when [tick].
        /// </summary>
        public event DampeningTimerTickEventHandler Tick
        {
            add { _Tick = (DampeningTimerTickEventHandler)Delegate.Combine(_Tick, value); }
			remove { _Tick = (DampeningTimerTickEventHandler)Delegate.Remove(_Tick, value); }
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
			// This resets the position and velocity, so calling Start while running restarts from
			// the start value. The rendering handler is removed before it is added, so it is
			// never attached twice.
			_currentValue = _startValue;
			_currentVelocity = 0;

			_lastPassedTicksCount = 0;

			_previousTicks = 0;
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
            // A second Stop, or a Stop before Start, does nothing and does not raise Completed.
            if (!_IsRunningFlag)
                return;

            _currentValue = _endValue;

			CompositionTarget.Rendering -= _OnRenderingLocDelegate;

			_IsRunningFlag = false;

			if (_Completed != null)
			{
				// Completed is passed null event args rather than EventArgs.Empty.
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

			// The first rendering frame only records the reference time and runs no step, so the
			// elapsed time always starts at zero after Start.
			if (_previousTicks == 0)
			{
				_previousTicks = currentTicks;
				animationCounts = 0;
			}
			else
			{
				// With zero or a negative rate, every frame runs exactly one step and the wall
				// clock is ignored.
				if (_desiredTicksPerSecond <= 0)
					animationCounts = 1;
				else
					animationCounts = Convert.ToInt32((currentTicks - _previousTicks) / _ticksBetweenAnimations) - _lastPassedTicksCount;
			}
				
			if (animationCounts > 0) // Make sure the animation is ready to fire (i.e. MinimumInterval is met).
			{
				bool animationResult = DoAnimate(animationCounts, out stopAnimation);

				// This must run even when the animation stops partway, so the next frame's count
				// stays relative to the total.
				_lastPassedTicksCount += animationCounts;
			
				if (animationResult)
					OnTick(_currentValue);

				// Stop snaps the value to the end value and raises Completed; the last Tick may
				// therefore report a value short of the end.
				if (stopAnimation)
					Stop();
			}
		}

		/// <summary>
		/// This runs up to the given number of steps, stopping at the first settled step. It
		/// returns false only when that last step settled.
		/// </summary>
		protected bool DoAnimate(int animationsCount, out bool stopAnimation)
		{
			stopAnimation = false;
			bool animationResult = false;

			for (int i = 0; i < animationsCount; i++)
			{
				double newValue, newVelocity;

				animationResult = Animate(_currentValue, _currentVelocity, _endValue, 
										  _attraction, _dampening, _terminalVelocity, 
										  _animationMinDifference, _animationMinDifference, 
										  out newValue, out newVelocity);

				if (animationResult)
				{
					_currentValue = newValue;
					_currentVelocity = newVelocity;
				}
				else
				{
					stopAnimation = true;
					break;
				}
			}

			return animationResult;
		}

        /// <summary>
        /// Called [tick].
        /// </summary>
        /// <param name="currentValue">The current value.</param>
        protected void OnTick(double currentValue)
        {
            if (_Tick != null)
				_Tick(this, new DampeningTimerTickEventArgs(currentValue));
        }

        //// -------------------------------------------------------------
        /// <summary>
        /// This method updates the MinAnimationDelta based upon a set of values.
        /// </summary>
        private void UpdateMinAnimationDelta()
        {
            // After either value changes, the stop threshold defaults to 0.5% of the distance and
            // the speed limit to 20% of it: 0 to 200 gives 1 and 40. Values set manually through
            // the properties are kept.
            if (!_UpdateIntervalOnly) // i.e. MinAnimationDelta wasn't set manually.
                _animationMinDifference = Math.Abs(_endValue - _startValue) * 0.005;

            if (!_UpdateTerminalVelocityOnly) // i.e. TerminalVelocity wasn't set manually.
                _terminalVelocity = Math.Abs(_endValue - _startValue) * 0.200;
        }

		//// -------------------------------------------------------------
		/// <summary>
		/// This method does the requested animation and uses the ref (pointer) values as
		/// its out result and current value and returns a bool to signify continue or not.
		/// </summary>
		/// <returns>A bool representing whether to continue animating or not.</returns>
		protected bool Animate(double currentValue, double currentVelocity, double targetValue, double attractionFator, double dampening, double terminalVelocity, double minValueDelta, double minVelocityDelta, out double newValue, out double newVelocity)
		{
			// This is one explicit Euler step. With the defaults, from 0 to 1 at rest, the
			// velocity is 0*0.74 + 1*0.25 = 0.25 and the new value is 0.25.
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

				// Apply terminal velocity. In other words, do not allow the velocity ('speed') of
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
				// Once settled, the value snaps exactly to the target.
				newValue = targetValue;
				newVelocity = 0;

				return false;
			}
		}
        #endregion	Private Methods
	}
}
