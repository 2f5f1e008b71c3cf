/*
 * Lets several pages share one zoom slider. Init hooks the slider's ValueChanged event. Each page
 * registers its range, step sizes, starting value and handler. Activate copies one page's settings
 * onto the slider. After that, slider moves are stored in that page's record and passed to its
 * handler, so switching back to a page restores its last zoom. Init must run before Activate, or
 * Activate only records the active page and leaves the slider untouched.
 */
namespace Nokia.NokiaPhotos.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Zoom value sent to the active view.
    /// </summary>
    public class ZoomSliderEventArgs : EventArgs
    {
        public ZoomSliderEventArgs(double current)
        {
            Current = current;
        }

        public double Current { get; private set; }
    }

    /// <summary>
    /// Shares the main window's zoom slider between the views: each view registers its own range
    /// and handler, and the slider works for the view last activated.
    /// </summary>
    public class NPZoomSliderController
    {
        private class ZoomClient
        {
            public double Min, Max, LargeChange, SmallChange, TickFrequency, Current;
            public ZoomSliderEventHandler Handler;
        }

        private Slider _slider;
        private readonly Dictionary<Page, ZoomClient> _clients = new Dictionary<Page, ZoomClient>();
        private ZoomClient _active;
        /// <summary>
        /// True only while Activate writes to the slider. Setting the range can coerce Value and
        /// raise ValueChanged, and this flag keeps those writes from reaching the handler or
        /// overwriting Current.
        /// </summary>
        private bool _activating;

        public void Init(Slider slider)
        {
            _slider = slider;
            _slider.ValueChanged += Slider_ValueChanged;
        }

        public void RegisterClient(Page client, double min, double max, double largeChange, double smallChange, double tickFrequency, double current, ZoomSliderEventHandler handler)
        {
            ZoomClient zc = new ZoomClient();
            zc.Min = min;
            zc.Max = max;
            zc.LargeChange = largeChange;
            zc.SmallChange = smallChange;
            zc.TickFrequency = tickFrequency;
            zc.Current = current;
            zc.Handler = handler;
            // Registering the same page again replaces its record. If that page is active, _active
            // still points at the old record until Activate is called again.
            _clients[client] = zc;
        }

        /// <summary>
        /// Puts the client's range and last value on the slider; an unregistered page leaves the
        /// slider to the previous client.
        /// </summary>
        public void Activate(Page client)
        {
            ZoomClient zc;
            if (client == null || !_clients.TryGetValue(client, out zc))
            {
                return;
            }
            _active = zc;
            if (_slider == null)
            {
                return;
            }
            _activating = true;
            try
            {
                _slider.Minimum = zc.Min;
                _slider.Maximum = zc.Max;
                _slider.LargeChange = zc.LargeChange;
                _slider.SmallChange = zc.SmallChange;
                _slider.TickFrequency = zc.TickFrequency;
                _slider.Value = zc.Current;
            }
            finally
            {
                _activating = false;
            }
        }

        public void ZoomInLargeChange()
        {
            if (_slider != null)
            {
                // Clamped so one step never passes the end of the range. For example, with Value
                // 3, LargeChange 2 and Maximum 4, this gives Min(4, 5) = 4.
                _slider.Value = Math.Min(_slider.Maximum, _slider.Value + _slider.LargeChange);
            }
        }

        public void ZoomOutLargeChange()
        {
            if (_slider != null)
            {
                _slider.Value = Math.Max(_slider.Minimum, _slider.Value - _slider.LargeChange);
            }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Before any page is activated, slider moves are ignored.
            if (_active == null || _activating)
            {
                return;
            }
            // Saved so the next Activate of this page puts the slider back where the user left it.
            _active.Current = e.NewValue;
            if (_active.Handler != null)
            {
                _active.Handler(this, new ZoomSliderEventArgs(e.NewValue));
            }
        }
    }
}
