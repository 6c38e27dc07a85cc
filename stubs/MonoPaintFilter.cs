// Works around Mono's X11 message loop, which hands WM_PAINT the wParam of the message before it
// (a WM_NCPAINT region): ComboBoxEx and DateTimePickerEx take a non-zero wParam for an HDC and
// crash. This filter drops such a WM_PAINT and repaints the control with wParam 0 through
// Control.Update(). Registered by the program's start and the library's example; not needed on
// Windows.
using System;
using System.Windows.Forms;
using BZComponent;

namespace MonoSupport
{
    public class MonoPaintFilter : IMessageFilter
    {
        public static void Register()
        {
            if (Type.GetType("Mono.Runtime") != null)
            {
                Application.AddMessageFilter(new MonoPaintFilter());
            }
        }

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg != 0x000F || m.WParam == IntPtr.Zero)
            {
                return false;
            }
            Control control = Control.FromHandle(m.HWnd);
            if (!(control is ComboBoxEx || control is DateTimePickerEx))
            {
                return false;
            }
            control.Update();
            return true;
        }
    }
}
