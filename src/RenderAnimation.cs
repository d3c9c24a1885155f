/*
 * Reports progress from 0 to 1 over a set duration, computed on each rendered frame from
 * wall-clock time. Start attaches to the WPF CompositionTarget.Rendering event, and each frame
 * raises Updated until the elapsed time reaches the duration. Stop then detaches the handler, sets
 * the progress to 1 and raises Completed.
 */
using System;

internal class RenderAnimation {
    private EventHandler m_renderingHandler;
    private DateTime m_startTime;
    private double m_currentRelativeTime;
    private bool m_isRunning;
    private TimeSpan m_duration;

    public double Progress {
        get { return m_currentRelativeTime; }
        private set { m_currentRelativeTime = value; }
    }

    public bool IsRunning {
        get { return m_isRunning; }
        private set { m_isRunning = value; }
    }

    public TimeSpan Duration {
        get { return m_duration; }
        set {
            if (IsRunning) throw new InvalidOperationException("Duration cannot be set while the animation is running!");

            m_duration = value;
        }
    }

    public event EventHandler Updated;
    public event EventHandler Completed;

    public RenderAnimation() {
        IsRunning = false;
        m_renderingHandler = OnRendering;
    }

    public void Start() {
        // OnRendering divides by the duration, so a zero duration is refused here.
        if (m_duration.TotalSeconds == 0) {
            throw new Exception("Duration not set!");
        }

        Progress = 0;

        m_startTime = DateTime.Now; // hold start time to have time values increase independent from frame rate
        // The handler is removed first, so calling Start while already running does not add it
        // a second time that Stop would leave attached.
        System.Windows.Media.CompositionTarget.Rendering -= m_renderingHandler;
        System.Windows.Media.CompositionTarget.Rendering += m_renderingHandler;

        IsRunning = true;
    }

    public void Stop() {
        StopAndNotify(isComplete: true);
    }

    /// <summary>
    /// With isComplete false the animation stops without raising Completed. IsRunning is still true
    /// while Completed handlers run.
    /// </summary>
    public void StopAndNotify(bool isComplete) {
        if (!IsRunning) {
            return;
        }

        Progress = 1;
        System.Windows.Media.CompositionTarget.Rendering -= m_renderingHandler;
        if (isComplete && Completed != null) {
            Completed(this, null);
        }

        IsRunning = false;
    }

    private void OnRendering(object sender, System.EventArgs e) {
        // With a 0.5 s duration, progress is 0.4 at 0.2 s after Start. On the frame where it
        // reaches or passes 1, Stop sets it to exactly 1, and Updated is not raised for that
        // frame.
        Progress = (DateTime.Now - m_startTime).TotalSeconds / Duration.TotalSeconds;

        if (Progress >= 1) {
            Stop();
        } else if (Updated != null) {
            Updated(this, null);
        }
    }
}
