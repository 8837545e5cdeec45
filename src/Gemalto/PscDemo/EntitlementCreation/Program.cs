/*
 * Starts Form1 on a single-threaded apartment; Main returns once it closes.
 */
using System;
using System.Windows.Forms;

namespace Gemalto.PscDemo.EntitlementCreation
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
