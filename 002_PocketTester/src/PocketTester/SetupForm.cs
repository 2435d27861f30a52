using System.Windows.Forms;

namespace PocketTester
{
    #region Windows Form Includes
    public partial class SetupForm : System.Windows.Forms.Form
    {
    }
        #endregion
}
