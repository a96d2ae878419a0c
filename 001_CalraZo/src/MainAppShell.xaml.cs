namespace CalraZo;

/// <summary>
/// The signed-in shell: the Nodes and Settings tabs, whose pages come from DI.
/// </summary>
public partial class MainAppShell : Shell
{
    public MainAppShell()
    {
        InitializeComponent();
    }
}
