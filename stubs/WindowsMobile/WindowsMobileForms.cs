// Stand-in for Microsoft.WindowsMobile.Forms: the device's picture picker and camera. Here each
// lets the user pick an image file and returns its name.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsMobile.Forms
{
    public class SelectPictureDialog : IDisposable
    {
        /// <summary>
        /// CameraAccess is stored but never read here; on the device it decides whether the picker
        /// also offers the camera.
        /// </summary>
        public bool CameraAccess { get; set; }

        public Control Owner { get; set; }

        public string FileName { get; private set; }

        public DialogResult ShowDialog()
        {
            return PictureFile.Pick(this.Owner, name => FileName = name);
        }

        public void Dispose()
        {
        }
    }

    public class CameraCaptureDialog : IDisposable
    {
        public string FileName { get; private set; }

        public DialogResult ShowDialog()
        {
            return PictureFile.Pick(null, name => FileName = name);
        }

        public void Dispose()
        {
        }
    }

    internal static class PictureFile
    {
        public static DialogResult Pick(Control owner, Action<string> done)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Pictures|*.jpg;*.jpeg;*.png;*.gif;*.bmp|All files|*.*";
                DialogResult result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
                if (result == DialogResult.OK)
                    done(dialog.FileName);
                return result == DialogResult.OK ? DialogResult.OK : DialogResult.Cancel;
            }
        }
    }
}
