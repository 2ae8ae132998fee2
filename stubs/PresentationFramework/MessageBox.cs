// A stand-in for WPF's MessageBox, for the tests under Mono: it writes the message to the console
// in place of showing it, as if OK was clicked.
namespace System.Windows
{
    public enum MessageBoxResult { None = 0, OK = 1 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            Console.WriteLine(messageBoxText);
            return MessageBoxResult.OK;
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return Show(caption + ": " + messageBoxText);
        }
    }
}
