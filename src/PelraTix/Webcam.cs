/*
 * Exposes a COM-registered class whose one method opens the webcam window modally with a target
 * file path. It returns the path of the saved image when the dialog ends with a true result, and a
 * fixed error string otherwise.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.IO.Compression;
using AForge;
using AForge.Video;
using AForge.Video.DirectShow;

namespace PelraTix {
    [Guid("57A7C46C-ADD7-4887-9280-432C0F79F109")]
    public interface ICamLibrary {
        [DispId(1)]
        string acquisisci(string percorso);
    }

    [ProgId("PelraTix.Webcam")]
    [Guid("F3739429-3661-46FC-8CBA-33E3563D8CD6")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Webcam : ICamLibrary {

        public Webcam() {

        }


        public String acquisisci(String file) {
            global::Webcam.MainWindow WC = new global::Webcam.MainWindow(file);

            WC.WindowState = System.Windows.WindowState.Normal;
            WC.ShowDialog();
            // DialogResult is a nullable bool, so both false and null (window closed without a
            // result) lead to the error string.
            if (WC.DialogResult == true)
                return WC.cattura;
            else
                return "[0x0012] Nessuna imamgine acquisita";// messa così per non avere problemi col visual basic;
        }
    }
}
