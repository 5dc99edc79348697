// Stand-in for the host program's CustomMessageBox (common controls): a WPF MessageBox whose
// icon is named by the string ("Error", "Information", "Question"). The WPF box cannot rename
// its buttons, so the button texts are not shown.
using System;
using System.Windows;

namespace Bravevia.Laser.CommonControls
{
    public static class CustomMessageBox
    {
        public static MessageBoxResult ShowOK(string text, string caption, string okText, string icon)
        {
            return MessageBox.Show(text, caption, MessageBoxButton.OK, ToImage(icon));
        }

        public static MessageBoxResult ShowOKCancel(string text, string caption, string okText, string cancelText, string icon)
        {
            return MessageBox.Show(text, caption, MessageBoxButton.OKCancel, ToImage(icon));
        }

        private static MessageBoxImage ToImage(string icon)
        {
            MessageBoxImage image;
            return Enum.TryParse(icon, out image) ? image : MessageBoxImage.None;
        }
    }
}
