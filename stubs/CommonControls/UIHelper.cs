// Stand-in for the host program's UIHelper (common controls).
using System.Linq;
using System.Windows;

namespace Bravevia.Laser.CommonControls
{
    public static class UIHelper
    {
        /// <summary>
        /// The active window of the application, else its main window.
        /// </summary>
        public static Window GetOwnerWindow()
        {
            var application = Application.Current;
            if (application == null)
            {
                return null;
            }
            return application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application.MainWindow;
        }
    }
}
