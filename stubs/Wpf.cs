// Stand-in for the WPF types NavisDb names (System.Windows), which don't exist on .NET on Linux:
// a plain element class and a MessageBox that writes its text to the console.
using System;

namespace System.Windows
{
  public class FrameworkElement
  {
  }

  public static class MessageBox
  {
    public static void Show(string messageBoxText)
    {
      Console.WriteLine(messageBoxText);
    }
  }
}
