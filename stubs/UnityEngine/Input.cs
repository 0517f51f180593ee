// Stand-in for Unity's Input: the keyboard is standard input, a key is down while a byte waits there.
using System.Runtime.InteropServices;

namespace UnityEngine {
	public class Input {
		[DllImport ("libc")] private static extern int ioctl(int fd, ulong request, out int count);

		// FIONREAD: bytes waiting on standard input, which stay unread
		public static bool anyKey { get { int count; return ((ioctl(0, 0x541B, out count) == 0) && (count > 0)); } }
	}
}
