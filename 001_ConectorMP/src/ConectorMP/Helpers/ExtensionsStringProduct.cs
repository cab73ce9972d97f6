/*
 * Extension method that shows any string in a Windows Forms message box.
 */
using System.Windows.Forms;


namespace ConectorMP.Helpers
{
    public static class ExtensionsStringProduct
    {
        public static void DramelinMenssage(this string menssage, string title, MessageBoxButtons messageButtons, MessageBoxIcon boxIcon)
        {
            // The pressed button is discarded, so callers cannot react to it.
            MessageBox.Show(menssage, title, messageButtons, boxIcon);
        }
    }
}
