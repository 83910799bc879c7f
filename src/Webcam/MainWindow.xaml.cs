/*
 * Shows a modal window that lists the DirectShow video input devices and streams frames from the
 * chosen one into an image control. When the button is pressed, it saves the next frame as a BMP
 * at the path given to the constructor. Each capture runs on a pool task that blocks until the
 * device stops. The task's continuation calls esci, which closes the dialog with a true result
 * only once finish has been set. The takesnapshot and finish flags are written on the UI thread
 * and read from the capture thread and the continuation.
 */
using System;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Webcam
{
    using System.Windows;
    using System.Windows.Media.Imaging;
    using AForge.Video;
    using AForge.Video.DirectShow;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public int WindowHeight { get; set; } = 100;
        public int WindowWidth { get; set; } = 100;

        private BackgroundWorker ViewMode;
        private VideoCaptureDevice LocalWebCam;
        public FilterInfoCollection LocalWebCamsCollection;
        private System.Windows.Threading.Dispatcher disp;
        /// <summary>
        /// Kept false while Window_Loaded fills the list and selects index 0, so the
        /// SelectionChanged that selection raises does not start a second capture.
        /// </summary>
        private Boolean canmodi;
        bool takesnapshot = false;
        private String percorso_foto;
        public bool finish = false;
        private CancellationTokenSource cts = new CancellationTokenSource();
        public String cattura { get; set; }

        private Task camTask;

        public MainWindow(String PATH)
        {
            InitializeComponent();
            percorso_foto = PATH;
            disp = this.Dispatcher;
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LocalWebCamsCollection = new FilterInfoCollection(FilterCategory.VideoInputDevice);

            foreach (FilterInfo device in LocalWebCamsCollection) {
                this.cameraList.Items.Add(device);
            }
            canmodi = false;

            this.cameraList.SelectedIndex = 0;

            try {
                // The continuation runs once the StartCam task completes, that is after the device
                // stops for any reason: a snapshot, a camera switch or closing the window.
                camTask =  this.StartCam(cts.Token, ((FilterInfo)this.cameraList.Items[0]).MonikerString).ContinueWith(ct =>
                { esci(); }, TaskContinuationOptions.None);
            } catch (Exception oe) {
                if (oe.GetType() == typeof(InvalidOperationException)) {
                    if(this.cameraList.Items.Count==0) {
                        MessageBox.Show("Errore...\n Nessuna webcam compatibile rilevata", "Quaderno Elettronico Qcam - Errore webcam non trovata",MessageBoxButton.OK,MessageBoxImage.Hand);
                        this.finish = false;

                        esci();
                        this.DialogResult = false;
                    }
                }                
            }
            
            this.canmodi = true;
            
        }

        private void esci()
        {
            // A stop caused by switching cameras leaves finish false, so the window stays open for
            // the new device.
            if(this.finish) {
                // Invoke is needed because esci is called from a task continuation, not from the
                // UI thread.
                disp.Invoke(new Action(() => {
                    try {
                        this.DialogResult = this.finish;
                    } catch (Exception e) {

                    }
                }));
            }
        }

        

        private async Task StartCam(CancellationToken token, String moniker)
        {
            // WaitForStop blocks this pool thread until SignalToStop is called, so the awaited
            // task, and with it StartCam, completes only when capture ends.
            await Task.Factory.StartNew(() =>
            {
                LocalWebCam = new VideoCaptureDevice(moniker);
                LocalWebCam.NewFrame += Cam_NewFrame;
                LocalWebCam.Start();

                int zoom;
                CameraControlFlags flags;
                LocalWebCam.GetCameraProperty(CameraControlProperty.Zoom, out zoom, out flags);
                LocalWebCam.WaitForStop();

            }, token);

        }

        private void Cam_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            try {
                BitmapImage bi;
                // Cloning gives the handler its own bitmap, which it can dispose independently of
                // the frame object the device passes in.
                using (var bitmap = (Bitmap)eventArgs.Frame.Clone()) {

                    bi = new BitmapImage();

                    // BitmapImage.UriSource etc must be set between BeginInit and EndInit calls.
                    bi.BeginInit();
                    MemoryStream ms = new MemoryStream();
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                    bi.StreamSource = ms;
                    // OnLoad makes EndInit decode the whole stream at once, so the image no longer
                    // depends on the stream afterwards.
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.EndInit();


                    // The flag is cleared so that only one file is written. Stopping the device
                    // then ends WaitForStop, which triggers the continuation with finish already
                    // true.
                    if (takesnapshot) {
                        bitmap.Save(percorso_foto, System.Drawing.Imaging.ImageFormat.Bmp);
                        this.takesnapshot = false;
                        LocalWebCam.SignalToStop();
                    }
                    // This is set on every frame, not only at the snapshot, but the caller reads
                    // it only when DialogResult is true.
                    cattura = percorso_foto;
                }
                bi.Freeze();//importantissimo questo freeze sulla bitmap altrimenti genera un'eccezzione negli altri thread;
                // Invoke blocks the capture thread until the UI thread has assigned the frame.
                disp.Invoke(new Action(() => {

                    
                    frameHolder.Source = bi;
                }));
            } catch (Exception ec) {
                // Any failure while handling a frame closes the dialog with a false result.
                disp.Invoke(new Action(() => {

                    this.DialogResult = false;
                }));
            }
            
        }

        private void cameraList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (canmodi) {
                // The new capture is started without waiting for the old one to stop. The old
                // task's continuation also calls esci, which does nothing while finish is false.
                LocalWebCam.SignalToStop();
                camTask = this.StartCam(cts.Token, ((FilterInfo)e.AddedItems[0]).MonikerString).ContinueWith(ct =>
                    { esci(); }, TaskContinuationOptions.None);
            }
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The next frame is saved and the device is stopped. Because finish is true, esci then
            // closes the dialog with a true result.
            this.takesnapshot = true;
            this.finish = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try {

                if(LocalWebCam!=null)
                LocalWebCam.SignalToStop();
            }catch(Exception ec) {

            }
            // Setting finish makes the continuation of the stopping capture go through esci's
            // dialog-result branch, whose exceptions are discarded.
            this.finish = true;

        }
    }
}
