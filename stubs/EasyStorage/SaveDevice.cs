// Stand-in for the EasyStorage library (XNA save devices): SaveDevice, SharedSaveDevice and
// PlayerSaveDevice. The machine's one device is the local application-data folder (on Linux
// $XDG_DATA_HOME, else ~/.local/share); a file "container/file" is stored under it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    /// <summary>
    /// A save device, updated by Game.Components (it belongs to no Game itself). Device selection and
    /// all completion events happen in Update, on the game thread. File jobs run one at a time: the
    /// file is written or read on a worker thread, the caller's FileAction runs on the game thread
    /// (a save's inside SaveAsync, a load's in the Update that completes it).
    /// </summary>
    public abstract class SaveDevice : GameComponent
    {
        private sealed class FileJob
        {
            public bool Save;
            public FileAction Action;
            public Task<byte[]> Io;
        }

        private readonly Queue<FileJob> _jobs = new Queue<FileJob>();
        private Task<byte[]> _lastIo = Task.FromResult<byte[]>(null);
        private string _root;

        protected SaveDevice() : base(null)
        {
        }

        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;
        public event EventHandler<EventArgs> DeviceSelected;
        public event EventHandler<EventArgs> DeviceReselectPromptClosed;
        public event SaveCompletedEventHandler SaveCompleted;
        public event LoadCompletedEventHandler LoadCompleted;

        public bool IsReady
        {
            get { return _root != null; }
        }

        public bool IsBusy
        {
            get { return _jobs.Count > 0; }
        }

        public bool WaitingForShowSelector { get; private set; }

        /// <summary>Selects the device on a later Update, then raises DeviceSelected.</summary>
        public void PromptForDevice()
        {
            WaitingForShowSelector = true;
        }

        public void ForcePromptForDevice()
        {
            WaitingForShowSelector = true;
        }

        public void SaveAsync(string containerName, string fileName, FileAction action)
        {
            byte[] data;
            try
            {
                MemoryStream stream = new MemoryStream();
                action(stream);
                data = stream.ToArray();
            }
            catch (Exception e)
            {
                _jobs.Enqueue(new FileJob { Save = true, Io = Task.FromException<byte[]>(e) });
                return;
            }
            string path = _FilePath(containerName, fileName);
            _Queue(true, null, () =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, data);
                return data;
            });
        }

        public void LoadAsync(string containerName, string fileName, FileAction action)
        {
            string path = _FilePath(containerName, fileName);
            _Queue(false, action, () =>
            {
                if (!File.Exists(path))
                    throw new FileNotFoundException("No saved file " + path, path);
                return File.ReadAllBytes(path);
            });
        }

        public override void Update(GameTime gameTime)
        {
            // Jobs queued during this Update (by its own event handlers) complete on a later one.
            int queued = _jobs.Count;
            if (WaitingForShowSelector)
            {
                WaitingForShowSelector = false;
                _root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                if (_root == string.Empty)
                {
                    _root = null;
                    _Respond(DeviceSelectorCanceled);
                }
                else if (DeviceSelected != null)
                    DeviceSelected(this, EventArgs.Empty);
            }
            else if (_root != null && !Directory.Exists(_root))
            {
                _root = null;
                _Respond(DeviceDisconnected);
            }

            while (queued-- > 0 && _jobs.Peek().Io.IsCompleted)
            {
                FileJob job = _jobs.Dequeue();
                // A job whose device was lost before it completed fails as EasyStorage's does.
                Exception error = !IsReady ? new InvalidOperationException("No storage device is selected.")
                    : job.Io.IsFaulted ? job.Io.Exception.InnerException : null;
                if (error == null && !job.Save)
                {
                    try
                    {
                        job.Action(new MemoryStream(job.Io.Result, false));
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                }
                FileActionCompletedEventArgs args = new FileActionCompletedEventArgs(error);
                if (job.Save && SaveCompleted != null)
                    SaveCompleted(this, args);
                else if (!job.Save && LoadCompleted != null)
                    LoadCompleted(this, args);
            }
            base.Update(gameTime);
        }

        private string _FilePath(string containerName, string fileName)
        {
            return _root == null ? null : Path.Combine(_root, containerName, fileName);
        }

        /// <summary>
        /// Queues a job whose file work runs after the previous job's. Without a device it fails with
        /// InvalidOperationException.
        /// </summary>
        private void _Queue(bool save, FileAction action, Func<byte[]> io)
        {
            bool ready = IsReady;
            _lastIo = _lastIo.ContinueWith(previous =>
            {
                if (!ready)
                    throw new InvalidOperationException("No storage device is selected.");
                return io();
            }, TaskScheduler.Default);
            _jobs.Enqueue(new FileJob { Save = save, Action = action, Io = _lastIo });
        }

        private void _Respond(EventHandler<SaveDeviceEventArgs> handler)
        {
            SaveDeviceEventArgs args = new SaveDeviceEventArgs();
            if (handler != null)
                handler(this, args);
            if (args.Response == SaveDeviceEventResponse.Force)
                WaitingForShowSelector = true;
            else if (args.Response == SaveDeviceEventResponse.Prompt && DeviceReselectPromptClosed != null)
                DeviceReselectPromptClosed(this, EventArgs.Empty);
        }
    }

    /// <summary>The device shared by all players.</summary>
    public class SharedSaveDevice : SaveDevice
    {
    }

    /// <summary>A player's own device.</summary>
    public class PlayerSaveDevice : SaveDevice
    {
        public PlayerSaveDevice(PlayerIndex player)
        {
            Player = player;
        }

        public PlayerIndex Player { get; private set; }
    }
}
