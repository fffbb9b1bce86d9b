/*
 * Starts the tool's message loop on an STA thread, with Form1 as its main window.
 */
using System;
using System.Windows.Forms;

namespace WeldeNix.ProjectTool
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
