using System.Windows;

namespace SpiralClockDemo
{
    public partial class App : Application
    {
    }
}
