/*
 * Creates the main form and runs its Windows Forms message loop.
 */
using System;
using System.Windows.Forms;

namespace psglicmgr
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            psglicmgr form = new psglicmgr();
            // A form disposed during construction ends the program without a message loop.
            if (!form.IsDisposed) {
                Application.Run(form);
            }
        }
    }
}
