/*
 * Starts the application with a FormFrother as its main window.
 */
using System;
using System.Windows.Forms;

namespace dive
{
	static class Program
	{
		[MTAThread]
        static void Main()
        {
            Application.Run(new FormFrother());
        }
    }
}
