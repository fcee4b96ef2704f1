/*
 * A Border that flashes its background between BlinkColor and transparent, driven by the shared 1
 * Hz event of DataBridge.blinker. Changes to the IsBlinkEnable dependency property are copied by
 * the change callback into the plain BlinkEnable field. The tick handler reads that field, the
 * control's IsEnabled and the blinker's _1Hz flag to choose the brush.
 */
using GUI.Models;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace GUI.UControls
{
    public class ucBlinkedBorder : Border
    {
        /// <summary>
        /// Registered under the name "IsBlinkEnable" to match the CLR wrapper. It defaults to false
        /// and binds two-way unless a binding says otherwise.
        /// </summary>
        public static readonly DependencyProperty BlinkProperty = DependencyProperty.Register("IsBlinkEnable", typeof(bool), typeof(ucBlinkedBorder), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, Callback));

        private static void Callback(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            ucBlinkedBorder us = (ucBlinkedBorder)o;
            us.BlinkEnable = (bool)(args.NewValue);
        }

        public bool BlinkEnable = false;

        private Brush flipColor = Brushes.Transparent;

        public bool IsBlinkEnable
        {
            get => (bool)GetValue(BlinkProperty);
            set => SetValue(BlinkProperty, value);
        }

        public Brush BlinkColor
        {
            get => flipColor;
            set => flipColor = value;
        }

        public ucBlinkedBorder()
        {
            DataBridge.blinker._1HzEvent += () =>
            {
                

                // Any false condition falls through to transparent, so turning blinking off or
                // disabling the control clears the colour on the next tick.
                if (BlinkEnable && IsEnabled && DataBridge.blinker._1Hz)
                {
                    Background = BlinkColor;
                }
                else
                {
                    Background = Brushes.Transparent;
                    
                }
                

            };
        }


    }



}
