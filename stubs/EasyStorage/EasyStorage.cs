// Stand-in for the EasyStorage library (XNA save devices): event types, enums and settings it exposes.
using System;
using System.IO;

namespace EasyStorage
{
    public delegate void FileAction(Stream stream);

    public delegate void SaveCompletedEventHandler(object sender, FileActionCompletedEventArgs e);

    public delegate void LoadCompletedEventHandler(object sender, FileActionCompletedEventArgs e);

    public class FileActionCompletedEventArgs : EventArgs
    {
        public FileActionCompletedEventArgs(Exception error)
        {
            Error = error;
        }

        /// <summary>What made the save or load fail, or null.</summary>
        public Exception Error { get; private set; }
    }

    public enum SaveDeviceEventResponse
    {
        Nothing,
        /// <summary>Ask whether to pick a device again (this machine has only one, so the answer is no).</summary>
        Prompt,
        /// <summary>Pick a device again.</summary>
        Force
    }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    public enum Language
    {
        English
    }

    public static class EasyStorageSettings
    {
        /// <summary>
        /// The stand-in shows no message boxes, so there is no text to localize.
        /// </summary>
        public static void SetSupportedLanguages(params Language[] languages)
        {
        }
    }
}
