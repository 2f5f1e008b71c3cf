/*
 * Content control that exposes an IsMuted flag as a dependency property, so templates and bindings
 * can react to it; registered without metadata, it defaults to false.
 */
using System;
using System.Windows.Controls;
using System.Windows;


namespace ElteVia
{
    public class MVMuteContentControl : ContentControl
    {
        public static readonly DependencyProperty IsMutedProperty = DependencyProperty.Register("IsMuted", typeof(Boolean), typeof(MVMuteContentControl));
        public Boolean IsMuted
        {
            get { return (Boolean)GetValue(MVMuteContentControl.IsMutedProperty); }
            set { SetValue(MVMuteContentControl.IsMutedProperty, value); }
        }
    }
}
