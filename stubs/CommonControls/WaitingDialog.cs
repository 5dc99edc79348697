// Stand-in for the host program's WaitingDialog (common controls): runs the work on the
// calling thread and returns when it is done. The owner may be null.
using System;
using System.Windows;

namespace Bravevia.Laser.CommonControls
{
    public static class WaitingDialog
    {
        public static void Show(Window owner, Action work)
        {
            work();
        }
    }
}
