/*
 * Shell shown when no usable account exists; its content is defined in XAML.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CalraZo.Pages;

namespace CalraZo;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
    }
}
