namespace PPTZS
{
    /// <summary>The debug window that PPTDebug keeps a field for.</summary>
    public class FrmDebug : System.Windows.Forms.Form
    {
    }
}
