using System.Windows;
using System.Windows.Controls;

namespace BrisaNex.ViewsHelpers
{
    /// <summary>
    /// PasswordBox.Password is no dependency property, so neither a binding nor a name convention
    /// reaches it. A password box names its view-model property with this attached property,
    /// e.g. h:PasswordBoxHelper.Password="{Binding PrivateKeyPasswordConfirm}", and the two follow
    /// each other both ways. Its default is no string, so the first bound value, null or empty
    /// too, already joins the box.
    /// </summary>
    public static class PasswordBoxHelper
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached(
            "Password", typeof(object), typeof(PasswordBoxHelper),
            new FrameworkPropertyMetadata(new object(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        private static readonly DependencyProperty IsUpdatingProperty = DependencyProperty.RegisterAttached(
            "IsUpdating", typeof(bool), typeof(PasswordBoxHelper));

        public static string GetPassword(DependencyObject element)
        {
            return element.GetValue(PasswordProperty) as string;
        }

        public static void SetPassword(DependencyObject element, string value)
        {
            element.SetValue(PasswordProperty, value);
        }

        private static void OnPasswordChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            var box = element as PasswordBox;
            if (box == null)
                return;

            box.PasswordChanged -= OnPasswordBoxChanged;
            if (!(bool)box.GetValue(IsUpdatingProperty))
                box.Password = e.NewValue as string ?? string.Empty;
            box.PasswordChanged += OnPasswordBoxChanged;
        }

        private static void OnPasswordBoxChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            box.SetValue(IsUpdatingProperty, true);
            SetPassword(box, box.Password);
            box.SetValue(IsUpdatingProperty, false);
        }
    }
}
