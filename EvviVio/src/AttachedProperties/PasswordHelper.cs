/*
 * Makes a PasswordBox's text bindable through an attached Password value, since the box's own
 * Password is not a dependency property. Setting Attach to true subscribes the box's
 * PasswordChanged, so typed text is copied into Password. Changes to Password from a binding or
 * setter are written back into the box. The private IsUpdating flag marks the copy that comes from
 * the box, so that change is not written back while the user types.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvviVio.AttachedProperties
{
    public static class PasswordHelper
    {
        // an attached dependency property which provides a 
        // bindable PasswordProperty property
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password",
            typeof(string), typeof(PasswordHelper),
            new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        /// <summary>
        /// True on a PasswordBox starts copying typed text into Password, and false stops it.
        /// </summary>
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach",
            typeof(bool), typeof(PasswordHelper), new PropertyMetadata(false, Attach));

        /// <summary>
        /// True only while PasswordChanged copies the box's text into Password, so
        /// OnPasswordPropertyChanged can tell that change from one made by a binding or setter.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty =
           DependencyProperty.RegisterAttached("IsUpdating", typeof(bool),
           typeof(PasswordHelper));

        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        private static void OnPasswordPropertyChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            // Unhooked while the box is written so the write does not come back through
            // PasswordChanged. It is rehooked afterwards only while Attach is true, leaving at most
            // one subscription.
            passwordBox.PasswordChanged -= PasswordChanged;

            // Example: the user types "a", PasswordChanged sets IsUpdating, and Password becomes
            // "a" with the flag true, so the box is left alone. A value pushed by a binding
            // arrives with the flag false and replaces the box's text.
            if (!GetIsUpdating(passwordBox))
            {
                passwordBox.Password = (string)e.NewValue;
            }
            if (GetAttach(passwordBox))
                passwordBox.PasswordChanged += PasswordChanged;
        }

        private static void Attach(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            // Attach set on anything other than a PasswordBox is ignored.
            if (passwordBox == null)
                return;

            // Removing the handler for an old true and adding it for a new true leaves at most one
            // subscription while Attach is true, and none once it turns false.
            if ((bool)e.OldValue)
            {
                passwordBox.PasswordChanged -= PasswordChanged;
            }

            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            SetIsUpdating(passwordBox, true);
            // The property-changed callback runs inside this call, so the flag must be raised
            // before it. The metadata sets no two-way default, so a binding on Password reaches
            // its source only with Mode=TwoWay.
            SetPassword(passwordBox, passwordBox.Password);
            SetIsUpdating(passwordBox, false);
        }
    }
}
