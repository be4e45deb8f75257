/*
 * Plays a caller of the library: recognizes an image file with TaldaRix.Puma and prints the result.
 * Usage: Example.exe <image> <OutputFormat> [<left> <top> <width> <height>]
 */
using System;
using System.Drawing;
using TaldaRix;

class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length != 2 && args.Length != 6)
        {
            Console.Error.WriteLine("usage: Example.exe <image> <OutputFormat> [<left> <top> <width> <height>]");
            return 2;
        }

        // the part that installing the engine plays on Windows
        TIGER.RecognitionEngine.Register();

        Puma puma = new Puma();
        if (!puma.Init((step, name, percent) => Console.WriteLine("[{0}] {1} {2}%", step, name, percent)))
        {
            Console.Error.WriteLine("Init refused");
            return 1;
        }
        puma.OutputFormat = short.Parse(args[1]);
        Rectangle rect = new Rectangle();
        if (args.Length == 6)
        {
            rect = new Rectangle(int.Parse(args[2]), int.Parse(args[3]), int.Parse(args[4]), int.Parse(args[5]));
        }
        Console.WriteLine(puma.Recognize(new Bitmap(args[0]), rect));
        puma.Close();
        return 0;
    }
}
