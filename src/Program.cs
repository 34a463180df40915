using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;

using dive;
using Json;

namespace dive
{
	static class Program
	{
		[DllImport("coredll")]
		private extern static void PostQuitMessage(int exitCode);

		[MTAThread]
        static void Main()
        {
            // FormFrother is the main form; the message loop and the process end when it closes.
            Application.Run(new FormFrother());
        }
    }
}
