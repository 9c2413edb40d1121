using System;
using Elbenor.Helper;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace Elbenor.Controls;

public class PinchToZoomContainer : ContentView
{
	/// <summary>
	/// Scale never goes below 1, so 1 means not zoomed.
	/// </summary>
	double _currentScale = 1;
	double _startScale = 1;
	double _xOffset;
	double _yOffset;
	private readonly double _width;
	private readonly double _height;
    /// <summary>
    /// Set while zoomed so Started fires once per zoom session and Finished once at the end.
    /// </summary>
    private bool _stopSwiping;

    public event EventHandler Started;
    public event EventHandler Finished;

    public PinchToZoomContainer()
    {
        var pinchGesture = new PinchGestureRecognizer();
        pinchGesture.PinchUpdated += OnPinchUpdated;
        GestureRecognizers.Add(pinchGesture);

        var tapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
        tapGestureRecognizer.Tapped += TapGesture_Tapped;
        GestureRecognizers.Add(tapGestureRecognizer);

        // Panning is only added on non-iOS platforms.
        if (DeviceInfo.Platform != DevicePlatform.iOS)
        {
            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(panGesture);
        }
        // The pan bounds use the current display's size, in device-independent units like the
        // translations.
        var displayInfo = DeviceDisplay.MainDisplayInfo;
        _width = displayInfo.Width / displayInfo.Density;
        _height = displayInfo.Height / displayInfo.Density;
    }

    private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
    {
        // Panning is ignored near unzoomed scale, below a 0.1 difference.
        if (Math.Abs(_currentScale - 1) < 0.1)
        {
            return;
        }

        switch (e.StatusType)
        {
            case GestureStatus.Running:

                // Translate and ensure we don't pan beyond the wrapped user interface element bounds.
                var translationX = e.TotalX + _xOffset;
                var translationY = e.TotalY + _yOffset;

                // Calculate the scaled width and height
                var scaledWidth = Content.Width * Content.Scale;
                var scaledHeight = Content.Height * Content.Scale;

                // Define the bounds for translation
                var minTranslationX = Math.Min(0, -scaledWidth / 2);
                // Upper bound is never below 0, so the content can always be moved back to the
                // origin.
                var maxTranslationX = Math.Max(0, _width - scaledWidth / 2);
                var minTranslationY = Math.Min(0, -scaledHeight / 2);
                var maxTranslationY = Math.Max(0, _height - scaledHeight / 2);

                // Clamp the translation values to the bounds
                if (translationX < minTranslationX)
                {
                    translationX = minTranslationX;
                }

                if (translationX > maxTranslationX)
                {
                    translationX = maxTranslationX;
                }

                if (translationY < minTranslationY)
                {
                    translationY = minTranslationY;
                }

                if (translationY > maxTranslationY)
                {
                    translationY = maxTranslationY;
                }

                // Apply the clamped translation values
                Content.TranslationX = translationX;
                Content.TranslationY = translationY;
                break;

            case GestureStatus.Completed:
                // Store the translation applied during the pan
                _xOffset = Content.TranslationX;
                _yOffset = Content.TranslationY;
                break;
        }
    }

    /// <summary>
    /// Double tap resets zoom and pan and always raises Finished.
    /// </summary>
    private void TapGesture_Tapped(object sender, EventArgs e)
    {
        _currentScale = 1;
        _startScale = 1;
        Content.Scale = 1;
        _xOffset = 0;
        _yOffset = 0;
        Content.TranslationX = 0;
        Content.TranslationY = 0;
        _stopSwiping = false;
        Finished?.Invoke(this, EventArgs.Empty);
    }

    private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
	{
		if(e.Status == GestureStatus.Started)
        {
            // Store the current scale factor applied to the wrapped user interface element,
            // and zero the components for the center point of the translate transform.
            if (_stopSwiping == false)
            {
                _stopSwiping = true;
                Started?.Invoke(this, EventArgs.Empty);
            }
            // Pinch scale is relative to this start value for the whole gesture.
            _startScale = Content.Scale;
            // Anchor at top-left so translation math is in plain offsets.
            Content.AnchorX = 0;
            Content.AnchorY = 0;
        }

        if (e.Status == GestureStatus.Running)
        {
            // Calculate the scale factor to be applied    
            _currentScale += (e.Scale - 1) * _startScale;
            _currentScale = Math.Max(1, _currentScale);

            // The ScaleOrigin is in relative coordinates to the wrapped user interface element,
            // so get the X pixel coordinate
            var renderedX = (Content.X + _xOffset) / Width;
            // Ratio of container width to scaled content width turns the relative origin into a
            // content offset.
            var deltaX = Width / (Content.Width * _startScale);
            var xOffsetDelta = (e.ScaleOrigin.X - renderedX) * deltaX;

            // Get the Y pixel coordinate
            var renderedY = (Content.Y + _yOffset) / Height;
            var deltaY = Height / (Content.Height * _startScale);
            var yOffsetDelta = (e.ScaleOrigin.Y - renderedY) * deltaY;

            // Calculate the transformed element pixel coordinates
            var transformedX = (_xOffset - (xOffsetDelta * (Content.Width * (_currentScale - _startScale))));
            var transformedY = (_yOffset - (yOffsetDelta * (Content.Height * (_currentScale - _startScale))));

            // Apply translation based on the change in origin
            // Clamp the translation values to ensure the content stays within valid bounds
            Content.TranslationX = (transformedX).Clamp(-Content.Width * (_currentScale - 1), 0);
            Content.TranslationY = (transformedY).Clamp(-Content.Height * (_currentScale - 1), 0);
            
            // Apply scale factor
            Content.Scale = _currentScale;
        }

        if (e.Status == GestureStatus.Completed)
        {
            // Store the translation delta's of the wrapped user interface element.
            _xOffset = Content.TranslationX;
            _yOffset = Content.TranslationY;
            
            // A pinch ending below 1.1 counts as unzoomed and re-enables swiping.
            if (Math.Abs(_currentScale - 1) < 0.1)
            {
                _stopSwiping = false;
                Finished?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
