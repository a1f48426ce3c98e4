using System;
using Xamarin.Forms;

namespace GarlaDor.SlideToActView
{
    /// <summary>
    /// "Slide to pay": a track with a thumb the user drags to the end; the fill bar follows the
    /// thumb. SlideCompleted fires when a pan ends with the thumb at the end of the track; a pan
    /// that stops short puts the thumb back. Reset puts it back after the handler refused.
    /// </summary>
    public class SlideToActView : AbsoluteLayout
    {
        View _thumb;
        View _trackBar;
        View _fillBar;
        bool _atEnd;
        bool _completed;

        public event EventHandler SlideCompleted;

        public SlideToActView()
        {
            var pan = new PanGestureRecognizer();
            pan.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(pan);
        }

        public View TrackBar
        {
            get { return _trackBar; }
            set { _trackBar = Place(_trackBar, value, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All); }
        }

        public View FillBar
        {
            get { return _fillBar; }
            set { _fillBar = Place(_fillBar, value, new Rectangle(0, 0, 0, 1), AbsoluteLayoutFlags.HeightProportional); }
        }

        public View Thumb
        {
            get { return _thumb; }
            set { _thumb = Place(_thumb, value, new Rectangle(0, 0, HeightRequest > 0 ? HeightRequest : 50, 1), AbsoluteLayoutFlags.HeightProportional); }
        }

        // Keeps the order track, fill, thumb, whatever order the parts are set in.
        View Place(View old, View view, Rectangle bounds, AbsoluteLayoutFlags flags)
        {
            if (old != null)
                Children.Remove(old);
            if (view != null)
            {
                SetLayoutBounds(view, bounds);
                SetLayoutFlags(view, flags);
                Children.Add(view);
                if (_fillBar != null && view != _fillBar) RaiseChild(_fillBar);
                if (_thumb != null) RaiseChild(_thumb);
            }
            return view;
        }

        double TrackLength
        {
            get { return Math.Max(0, Width - (_thumb != null && _thumb.Width > 0 ? _thumb.Width : HeightRequest)); }
        }

        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (_completed)
                return;
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    _atEnd = false;
                    MoveTo(0);
                    break;
                case GestureStatus.Running:
                    MoveTo(Math.Max(0, Math.Min(e.TotalX, TrackLength)));
                    // Reaching the end is kept until the finger lifts.
                    _atEnd = e.TotalX > 0 && e.TotalX >= TrackLength;
                    break;
                case GestureStatus.Completed:
                    if (_atEnd)
                    {
                        _completed = true;
                        MoveTo(TrackLength);
                        SlideCompleted?.Invoke(this, EventArgs.Empty);
                    }
                    else
                        MoveTo(0);
                    break;
                case GestureStatus.Canceled:
                    MoveTo(0);
                    break;
            }
        }

        void MoveTo(double offset)
        {
            if (_thumb != null)
                _thumb.TranslationX = offset;
            if (_fillBar != null)
                SetLayoutBounds(_fillBar, new Rectangle(0, 0, offset + (_thumb != null && _thumb.Width > 0 ? _thumb.Width : HeightRequest), 1));
        }

        public void Reset()
        {
            _completed = false;
            _atEnd = false;
            MoveTo(0);
        }
    }
}
