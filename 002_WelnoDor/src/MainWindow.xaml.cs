using System.Windows;
using System.Windows.Forms.Integration;
using NAudio.Gui;

namespace WelnoDor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // Level meters fed by PlaybackEngine, one per output channel.
        public static WaveformPainter wfPainter1, wfPainter2, wfPainter3, wfPainter4, wfPainter5, wfPainter6;

        public MainWindow()
        {
            InitializeComponent();
            foreach (var painter in new[] { wfPainter1 = new WaveformPainter(), wfPainter2 = new WaveformPainter(), wfPainter3 = new WaveformPainter(),
                wfPainter4 = new WaveformPainter(), wfPainter5 = new WaveformPainter(), wfPainter6 = new WaveformPainter() })
            {
                meters.Children.Add(new WindowsFormsHost { Child = painter, Height = 40 });
            }
        }
    }
}
