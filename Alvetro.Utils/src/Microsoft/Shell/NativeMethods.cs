namespace Microsoft.Shell
{
	using System;
	using System.ComponentModel;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Windows;

	/// <summary>
	/// Suppresses the runtime's security stack walk on each call into the native functions below.
	/// </summary>
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static class NativeMethods
	{
		public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);

		/// <summary>
		/// Shell API Interop: CommandLineToArgvW imported from shell32.dll
		/// </summary>
		/// <param name="cmdLine">The complete command-line, not including the name of the executable itself (PWSTR)</param>
		/// <param name="numArgs">Number of arguments (int*)</param>
		/// <returns>Returns an array that contains the command-line arguments passed to the application</returns>
		[DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
		extern static IntPtr _CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);

		/// <summary>
		/// Common Windows API: LocalFree imported from kernel32.dll
		/// </summary>
		/// <param name="hMem">A handle to the local memory object (HLOCAL)</param>
		/// <returns>Returns NULL if the function succeeds; otherwise, it returns a handle to the local memory object</returns>
		[DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
		extern static IntPtr _LocalFree(IntPtr hMem);

		/// <summary>
		/// The CommandLineToArgvW function parses a Unicode command line string and returns an array of pointers 
		/// to the command line arguments, along with a count of such arguments, in a way that is similar to the 
		/// standard C run-time argv and argc values
		/// </summary>
		/// <param name="cmdLine">The complete command-line, not including the name of the executable itself (PWSTR)</param>
		/// <returns>Returns an array that contains the command-line arguments passed to the application</returns>
		public static string[] CommandLineToArgvW(string cmdLine)
		{
			// Starts as zero so the finally block has a defined value to free even if the call
			// throws before assigning it.
			IntPtr argv = IntPtr.Zero;

			try
			{
				int numArgs = 0;

				argv = _CommandLineToArgvW(cmdLine, out numArgs);

				if (argv == IntPtr.Zero)
				{
					// A null result means the string could not be split, so no array exists to
					// read.
					throw new Win32Exception();
				}

				string[] args = new string[numArgs];
				for (int i = 0; i < numArgs; i++)
				{
					// argv is an array of native pointers, so element i sits at i times the
					// pointer size; on 64-bit, element 2 is at offset 16.
					IntPtr pArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
					// Copies each UTF-16 string into managed memory, so the results stay valid
					// after the block is freed.
					args[i] = Marshal.PtrToStringUni(pArg);
				}

				return args;
			}
			finally
			{
				// Free memory obtained by CommandLineToArgvW
				_LocalFree(argv);
			}
		}
	}
} // namespace Microsoft.Shell
