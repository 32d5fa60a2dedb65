using System.Windows.Forms;

namespace DRAVEVIO.PCM.COUGAR.ConfigurationWizard
{
    /// <summary>
    /// Text box of one order code field on the order code selection page.
    /// </summary>
    public class WTextBox : TextBox
    {
    }
}
