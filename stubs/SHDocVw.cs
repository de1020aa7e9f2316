// Stand-in for SHDocVw (the Windows shell's list of open Explorer and Internet Explorer windows).
// A plain stand-in written from the callers: there are no Explorer windows here, so the list is empty.
using System.Collections;

namespace SHDocVw
{
    public interface ShellWindows : IEnumerable
    {
    }

    public class ShellWindowsClass : ShellWindows
    {
        public IEnumerator GetEnumerator()
        {
            return new object[0].GetEnumerator();
        }
    }

    /// <summary>An Explorer window: its window handle and the address it shows.</summary>
    public class ShellBrowserWindow
    {
        public int HWND { get; internal set; }

        public string LocationURL { get; internal set; }
    }
}
