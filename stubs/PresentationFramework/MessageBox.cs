// Stand-in for WPF's PresentationFramework assembly, which Mono doesn't have: only
// System.Windows.MessageBox.Show(string) and MessageBoxResult, which VideoSummaryManager names.
// Show writes the text to standard error.
using System;

namespace System.Windows
{
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            Console.Error.WriteLine(messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}
