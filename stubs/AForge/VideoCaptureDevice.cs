// Stand-in for AForge's DirectShow webcam devices (AForge.Video, AForge.Video.DirectShow).
// The cameras are the image files in the folder that STUB_CAMERAS names, one camera a file;
// a started device raises NewFrame about every 100 ms with a new Bitmap read from its image.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;

namespace AForge.Video
{
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }

        public Bitmap Frame { get; private set; }
    }
}

namespace AForge.Video.DirectShow
{
    using AForge.Video;

    public static class FilterCategory
    {
        // DirectShow's category of video input devices.
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string monikerString)
        {
            MonikerString = monikerString;
            Name = Path.GetFileNameWithoutExtension(monikerString);
        }

        public string Name { get; private set; }

        public string MonikerString { get; private set; }
    }

    /// <summary>
    /// The devices of a category: one for each file in the folder STUB_CAMERAS; none when it is unset or missing.
    /// </summary>
    public class FilterInfoCollection : List<FilterInfo>
    {
        public FilterInfoCollection(Guid category)
        {
            string folder = Environment.GetEnvironmentVariable("STUB_CAMERAS");
            if (category != FilterCategory.VideoInputDevice || string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return;
            foreach (string file in Directory.GetFiles(folder))
                Add(new FilterInfo(file));
        }
    }

    public enum CameraControlProperty
    {
        Zoom
    }

    public enum CameraControlFlags
    {
        None
    }

    public class VideoCaptureDevice
    {
        private readonly string source;
        private Thread thread;
        private ManualResetEvent stopEvent;

        public VideoCaptureDevice(string deviceMoniker)
        {
            source = deviceMoniker;
        }

        public event EventHandler<NewFrameEventArgs> NewFrame;

        public void Start()
        {
            stopEvent = new ManualResetEvent(false);
            thread = new Thread(WorkerThread) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Only asks the thread to end, so a NewFrame handler may call it.
        /// </summary>
        public void SignalToStop()
        {
            if (stopEvent != null)
                stopEvent.Set();
        }

        public void WaitForStop()
        {
            if (thread != null)
                thread.Join();
        }

        /// <summary>
        /// The stand-in has no camera controls.
        /// </summary>
        public bool GetCameraProperty(CameraControlProperty property, out int value, out CameraControlFlags controlFlags)
        {
            value = 0;
            controlFlags = CameraControlFlags.None;
            return false;
        }

        private void WorkerThread()
        {
            do {
                using (var frame = new Bitmap(source)) {
                    EventHandler<NewFrameEventArgs> handler = NewFrame;
                    if (handler != null)
                        handler(this, new NewFrameEventArgs(frame));
                }
            } while (!stopEvent.WaitOne(100));
        }
    }
}
