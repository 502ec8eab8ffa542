using System.Windows.Forms;

namespace TaskbarPet
{
    // AppContext and PetForm take the app's icon from here.
    public class Form1 : Form
    {
    }
}
