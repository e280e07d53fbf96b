/*
 * Times a wall-clock interval: Start stores the current DateTime ticks, and IsFinished compares
 * the milliseconds elapsed since then against the interval.
 */
using System;

public class DeltaTimer
{
    private long m_fStartedTime;
    private float m_fIntervalMS;

    public DeltaTimer()
    {
        m_fStartedTime = 0;
        m_fIntervalMS = 0;
    }

    public long GetCurrentTime()
    {
        return DateTime.Now.Ticks;
    }

    public void Start(float fIntervalMS)
    {
        m_fStartedTime = GetCurrentTime();
        m_fIntervalMS = fIntervalMS;
    }

    public bool IsFinished()
    {
        long elapsedTicks = GetCurrentTime() - m_fStartedTime;
        // For example, 25,000,000 ticks divided by 10,000 ticks per millisecond gives 2500 ms.
        // Integer division drops any partial millisecond.
        long elapsedMilisecs = elapsedTicks / TimeSpan.TicksPerMillisecond;

        // The comparison is strict, so an elapsed time exactly equal to the interval is not yet
        // finished.
        if (elapsedMilisecs > m_fIntervalMS)
        {
            return true;
        }

        return false;
    }
}
