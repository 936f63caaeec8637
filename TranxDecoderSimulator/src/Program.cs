/*
 * Starts the simulator by running the TranxDecoder window as the Windows Forms main form.
 */
using System;
using System.Windows.Forms;

namespace TranxDecoderSimulator
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new TranxDecoder());
        }
    }
}
