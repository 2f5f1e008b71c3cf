/*
 * Content control that exposes an IsPlaying flag as a dependency property, so templates and
 * bindings can react to it; registered without metadata, it defaults to false.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace ElteVia
{
    public class MVPlayContentControl : ContentControl
    {
        public static readonly DependencyProperty IsPlayingProperty = DependencyProperty.Register("IsPlaying", typeof(Boolean), typeof(MVPlayContentControl));
        public Boolean IsPlaying
        {
            get { return (Boolean)GetValue(MVPlayContentControl.IsPlayingProperty); }
            set { SetValue(MVPlayContentControl.IsPlayingProperty, value); }
        }
    }

}
