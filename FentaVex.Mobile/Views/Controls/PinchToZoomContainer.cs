/*
 * Wraps a single child view and lets the user zoom and pan it with gestures. A pinch or double tap
 * sets Content.Scale and Translation around the touch point, with the anchor at the top-left
 * corner, and a pan moves the view within the bounds of the zoomed content. Each gesture runs as
 * StartScaling, then ExecuteScaling, then EndGesture. The fields carry the scale and offsets from
 * one gesture to the next. A scale ending below MinScale, or any new layout size, animates the
 * view back to MinScale at no offset. PinchStarted and PinchEnded report the current scale to
 * listeners.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FentaVex.Mobile.Views.Controls
{
    public class PinchToZoomContainer : ContentView
    {
        double _startScale;
        double _currentScale;
        double _startX;
        double _startY;
        double _xOffset;
        double _yOffset;

        public event Action<double> PinchStarted;
        public event Action<double> PinchEnded;
        /// <summary>
        /// Lower limit while a pinch is running; the view may shrink this far but is snapped back
        /// to MinScale when the gesture ends.
        /// </summary>
        public double MinBounceScale { get; set; } = 0.9;
        public double MinScale { get; set; } = 1;
        public double MaxScale { get; set; } = 4;

        public PinchToZoomContainer()
        {
            TapGestureRecognizer zoomgesture = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            zoomgesture.Tapped += OnTapped;
            GestureRecognizers.Add(zoomgesture);

            PinchGestureRecognizer pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);

            PanGestureRecognizer panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(panGesture);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            RestoreScaleValues();

            // Reset the Content's AnchorX and AnchorY values
            Content.AnchorX = 0.5;
            Content.AnchorY = 0.5;

            base.OnSizeAllocated(width, height);
        }

        void RestoreScaleValues()
        {
            // Starts 250 ms animations back to MinScale and zero offset, then resets the stored
            // scale and offsets right away, so the next gesture starts from that rest state.
            Content.ScaleTo(MinScale, 250, Easing.CubicInOut);
            Content.TranslateTo(0, 0, 250, Easing.CubicInOut);

            _currentScale = MinScale;
            _xOffset = Content.TranslationX = 0;
            _yOffset = Content.TranslationY = 0;

            PinchEnded?.Invoke(_currentScale);
        }

        /// <summary>
        /// A double tap toggles: if the view is zoomed at all, it resets; otherwise it zooms to
        /// MaxScale around the centre (0.5, 0.5).
        /// </summary>
        void OnTapped(object sender, EventArgs e)
        {

            if (Content.Scale > MinScale)
            {
                RestoreScaleValues();
                return;
            }

            StartScaling();
            ExecuteScaling(MaxScale, 0.5, 0.5);
            EndGesture();
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            switch (e.Status)
            {
                case GestureStatus.Started:
                    StartScaling();
                    break;
                case GestureStatus.Running:
                    ExecuteScaling(e.Scale, e.ScaleOrigin.X, e.ScaleOrigin.Y);
                    break;
                case GestureStatus.Completed:
                    EndGesture();
                    break;
            }
        }

        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    _startX = e.TotalX;
                    _startY = e.TotalY;
                    Content.AnchorX = 0;
                    Content.AnchorY = 0;
                    break;
                case GestureStatus.Running:
                    // The scaled content is Scale×Width wide with its anchor at 0, so translation
                    // is kept between −(Scale×Width − Width) and 0 and the edges never move inside
                    // the container. For example, at scale 2 and width 300, TranslationX stays in
                    // [−300, 0]; at scale 1 no pan is possible.
                    double maxTranslationX = (Content.Scale * Content.Width) - Content.Width;
                    Content.TranslationX = Math.Min(0, Math.Max(-maxTranslationX, _xOffset + e.TotalX - _startX));

                    double maxTranslationY = (Content.Scale * Content.Height) - Content.Height;
                    Content.TranslationY = Math.Min(0, Math.Max(-maxTranslationY, _yOffset + e.TotalY - _startY));
                    break;
                case GestureStatus.Completed:
                    EndGesture();
                    break;
            }
        }

        void StartScaling()
        {
            _startScale = Content.Scale;
            Content.AnchorX = 0;
            Content.AnchorY = 0;
            PinchStarted?.Invoke(_currentScale);
        }

        void ExecuteScaling(double scale, double x, double y)
        {

            // Each pinch update adds its step change, weighted by the scale the gesture began at,
            // to the running scale. The result is held within [MinBounceScale, MaxScale]. For a
            // double tap from rest, _startScale is 1 and the scale is 4, so _currentScale becomes
            // 1 + 3×1 = 4.
            _currentScale += (scale - 1) * _startScale;
            _currentScale = Math.Max(MinBounceScale, _currentScale);
            _currentScale = Math.Min(MaxScale, _currentScale);

            // Converts the gesture origin, given as a fraction of the container, into a fraction
            // of the content at its starting scale. For content filling the container with no
            // offset, renderedX is 0 and deltaX is 1, so originX equals x.
            var renderedX = (Content.X + _xOffset) / Width;
            var deltaX = 1 / (Content.Width / Width * _startScale);
            var originX = (x - renderedX) * deltaX;

            var renderedY = (Content.Y + _yOffset) / Height;
            var deltaY = 1 / (Content.Height / Height * _startScale);
            var originY = (y - renderedY) * deltaY;

            // Shifts the view so the point under the origin stays in place while the scale grows.
            // For the double-tap example, targetX = 0 − 0.5×W×3 = −1.5W. That value lies within
            // the clamp range [−3W, 0], so the zoom stays centred.
            var targetX = _xOffset - (originX * Content.Width) * (_currentScale - _startScale);
            var targetY = _yOffset - (originY * Content.Height) * (_currentScale - _startScale);

            Content.TranslationX = targetX.Clamp(-Content.Width * (_currentScale - 1), 0);
            Content.TranslationY = targetY.Clamp(-Content.Height * (_currentScale - 1), 0);
            Content.Scale = _currentScale;

        }

        /// <summary>
        /// Saves the final translation as the base for the next pan or pinch. A scale left in the
        /// bounce range below MinScale is restored instead, and PinchEnded is then raised by
        /// RestoreScaleValues.
        /// </summary>
        void EndGesture()
        {
            _xOffset = Content.TranslationX;
            _yOffset = Content.TranslationY;

            if (_currentScale < MinScale)
            {
                RestoreScaleValues();
                return;
            }

            PinchEnded?.Invoke(_currentScale);
        }
    }
}
