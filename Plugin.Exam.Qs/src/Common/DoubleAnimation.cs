/*
 * Animates a number from a start value to an end value over a set time, using a DispatcherTimer
 * that ticks about every 16 ms. Each tick turns elapsed time into a fraction and reports the
 * interpolated value. Once the time is up it reports the exact end value and raises Completed.
 * BeginAnimation starts the run; calling it again stops the running timer and restarts from the
 * start value.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 由 DispatcherTimer 驱动的数值渐变：在给定毫秒内把数值从 from 变到 to，每一步回调 onValue，结束时调用 Completed
    /// </summary>
    public class DoubleAnimation
    {
        private readonly double m_from;
        private readonly double m_to;
        private readonly int m_milliseconds;
        private readonly Action<double> m_onValue;
        private DispatcherTimer m_timer;
        private DateTime m_start;

        public DoubleAnimation(double from, double to, int milliseconds, Action<double> onValue)
        {
            m_from = from;
            m_to = to;
            m_milliseconds = milliseconds;
            m_onValue = onValue;
        }

        /// <summary>
        /// 渐变结束后调用
        /// </summary>
        public Action Completed { get; set; }

        /// <summary>
        /// 开始渐变（在界面线程上回调）
        /// </summary>
        public void BeginAnimation()
        {
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.Invoke(() =>
            {
                m_timer?.Stop();
                m_start = DateTime.Now;
                m_onValue?.Invoke(m_from);
                m_timer = new DispatcherTimer(DispatcherPriority.Render, dispatcher) { Interval = TimeSpan.FromMilliseconds(16) };
                m_timer.Tick += OnTick;
                m_timer.Start();
            });
        }

        private void OnTick(object sender, EventArgs e)
        {
            // Progress is elapsed time divided by the duration. For example, 150 ms into a 300 ms
            // run from 0 to 10 gives 0.5, which reports 5. A zero or negative duration finishes on
            // the first tick.
            double progress = m_milliseconds <= 0 ? 1 : (DateTime.Now - m_start).TotalMilliseconds / m_milliseconds;
            if (progress >= 1)
            {
                m_timer.Stop();
                m_timer.Tick -= OnTick;
                m_onValue?.Invoke(m_to);
                Completed?.Invoke();
                return;
            }
            m_onValue?.Invoke(m_from + (m_to - m_from) * progress);
        }
    }
}
