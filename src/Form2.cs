/*
 * Install dialog; ModUrl returns whatever text was typed into the URL box.
 */
namespace HBModManager
{
    public partial class Form2 : Form
    {
        public string ModUrl => url.Text;

        public Form2()
        {
            InitializeComponent();
        }
    }
}
