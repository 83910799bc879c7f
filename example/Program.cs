using System;
using PelraTix;

namespace Example
{
    /// <summary>
    /// Does the calling program's part: acquisisci(path) through ICamLibrary, as a COM client would.
    /// </summary>
    static class Program
    {
        // WPF windows need an STA thread, as the calling program's thread is.
        [STAThread]
        static void Main(string[] args)
        {
            ICamLibrary camera = new PelraTix.Webcam();
            Console.WriteLine(camera.acquisisci(args[0]));
        }
    }
}
