/*
 * Makes the current process exit with code 0 once the process that launched it is gone, using one
 * watcher per operating system chosen when Initialize runs. The Windows watcher finds the parent
 * through NtQueryInformationProcess and subscribes to its Exited event. The Linux watcher polls
 * getppid once a second and treats any change as the parent having died. The macOS watcher
 * registers a kqueue exit filter on the parent and routes it into the main CoreFoundation run
 * loop. Each Initialize call creates and starts a new watcher without stopping the previous one.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SolbeTec.Core.Utils;

namespace BrivaVel.Utility;

internal static class ParentProcessMonitor {
    private interface IParentMonitor {
        public int ParentProcessId { get; }

        public void Initialize();
    }

    private static IParentMonitor impl;

    /// <summary>
    /// Returns -1 until Initialize has picked a watcher, and on platforms with none. A Windows
    /// watcher whose parent lookup failed reports 0, the int default.
    /// </summary>
    public static int ParentProcessId => impl?.ParentProcessId ?? -1;

    public static void Initialize() {
        try {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                impl = new WindowsMonitor();
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                impl = new MacOsxMonitor();
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                impl = new LinuxMonitor();
            else
                impl = null;

            impl?.Initialize();
        } catch (Exception e) {
            // Failures are reported and swallowed, so startup continues without monitoring.
            Console.Error.WriteLine("Warning: ParentProcessMonitor exception: " + e.Message);
        }
    }

    private sealed class WindowsMonitor : IParentMonitor {
        public int ParentProcessId { get; private set; }

        public void Initialize() {
            Process parentProc = ParentProcessUtilities.GetParentProcess();
            // A null result means the parent could not be found, which leaves no exit hook and
            // ParentProcessId at 0.
            if (parentProc == null) return;

            // Without EnableRaisingEvents the Exited event is never raised.
            parentProc.EnableRaisingEvents = true;
            parentProc.Exited += (_, _) => {
                Environment.Exit(0);
                return;
            };
            ParentProcessId = parentProc.Id;
        }

        /// <summary>
        /// Its pointer-sized fields mirror, in order and count, the record that
        /// NtQueryInformationProcess fills for information class 0. Marshal.SizeOf of this struct
        /// is passed as the buffer length, so changing the fields breaks the call. Only
        /// InheritedFromUniqueProcessId, the parent pid, is read.
        /// </summary>
        private struct ParentProcessUtilities {
            public nint Reserved1;
            public nint PebBaseAddress;
            public nint Reserved2_0;
            public nint Reserved2_1;
            public nint UniqueProcessId;
            public nint InheritedFromUniqueProcessId;

            [DllImport("ntdll.dll", EntryPoint = "NtQueryInformationProcess")]
            private static extern int NtQueryInformationProcess(nint processHandle, int processInformationClass, ref ParentProcessUtilities processInformation, int processInformationLength, out int returnLength);

            public static Process GetParentProcess() {
                return GetParentProcess(Process.GetCurrentProcess().Handle);
            }

            private static Process GetParentProcess(nint handle) {
                ParentProcessUtilities pbi = new();
                int status = NtQueryInformationProcess(handle, 0, ref pbi, Marshal.SizeOf(pbi), out int _);
                // A nonzero status is a failed NTSTATUS, so no parent is returned.
                if (status != 0) return null;

                try {
                    // GetProcessById throws when no process has that id, for example when the
                    // parent has already exited, and the catch turns that into null.
                    return Process.GetProcessById(pbi.InheritedFromUniqueProcessId.ToInt32());
                } catch (Exception) {
                    // not found
                    return null;
                }
            }
        }
    }

    private sealed class LinuxMonitor : IParentMonitor {
        [DllImport("libc", EntryPoint = "getppid")]
        private static extern int getppid();

        public int ParentProcessId { get; private set; }

        public void Initialize() {
            // The pid seen at startup is the baseline that the poll loop compares against.
            ParentProcessId = getppid();

            _ = Task.Factory.StartNew(async () => {
                int ppid;
                do {
                    await Task.Delay(1000);
                    ppid = getppid();
                } while (ppid == ParentProcessId);

                Log.WriteLine(eLog.Default, $"[GMLServer] PPID migrated {ppid} != {ParentProcessId}; Assuming parent process has exited. Terminating.");
                Environment.Exit(0);
            }, TaskCreationOptions.LongRunning);
        }
    }

    private sealed class MacOsxMonitor : IParentMonitor {
        #region Interop

        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "getppid")]
        private static extern int getppid();

        private static readonly nint kCFAllocatorDefault = IntPtr.Zero;
        /// <summary>
        /// These must equal the macOS kqueue header values for a process filter that reports exit.
        /// </summary>
        private const int EVFILT_PROC = -5;
        private const int EV_ADD = 1;
        private const int EV_ENABLE = 4;
        private const uint NOTE_EXIT = 0x80000000;

        /// <summary>
        /// A sequential-layout class is marshalled as a pointer to its fields, which lets callers
        /// pass null for an empty change or event list.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private sealed class kevent_s {
            public nint ident;
            public Int16 filter;
            public UInt16 flags;
            public UInt32 fflags;
            public Int64 data;
            public nint udata;
            public UInt64 ext0;
            public UInt64 ext1;
            public UInt64 ext2;
            public UInt64 ext3;

            public kevent_s() { }

            public kevent_s(nint ident, Int16 filter, UInt16 flags, UInt32 fflags, Int64 data, nint udata) {
                this.ident = ident;
                this.filter = filter;
                this.flags = flags;
                this.fflags = fflags;
                this.data = data;
                this.udata = udata;
                this.ext0 = 0;
                this.ext1 = 0;
                this.ext2 = 0;
                this.ext3 = 0;
            }
        }

        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "kqueue")]
        private static extern int kqueue();

        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "kevent")]
        private static extern int kevent(int kq, kevent_s changelist, int nchanges, kevent_s eventlist, int nevent, nint timeout);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFFileDescriptorCreate")]
        private static extern nint CFFileDescriptorCreate(nint allocator, int fd, bool closeOnInvalidate, CFFileDescriptorCallBack callback, nint context);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFFileDescriptorEnableCallBacks")]
        private static extern void CFFileDescriptorEnableCallBacks(nint f, int callbackTypes);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFFileDescriptorCreateRunLoopSource")]
        private static extern nint CFFileDescriptorCreateRunLoopSource(nint allocator, nint f, int order);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRunLoopAddSource")]
        private static extern bool CFRunLoopAddSource(nint rl, nint source, nint mode);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRunLoopGetMain")]
        private static extern nint CFRunLoopGetMain();

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRelease")]
        private static extern void CFRelease(nint cf);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFFileDescriptorGetNativeDescriptor")]
        private static extern int CFFileDescriptorGetNativeDescriptor(nint f);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFFileDescriptorInvalidate")]
        private static extern void CFFileDescriptorInvalidate(nint f);

        private const int kCFFileDescriptorReadCallBack = 1;

        /// <summary>
        /// This is the signature CoreFoundation calls back with: the file descriptor object, the
        /// callback types that fired and the context info, which is null here.
        /// </summary>
        private delegate void CFFileDescriptorCallBack(nint f, uint callbackTypes, nint info);
        #endregion

        // Keeps the delegate handed to native code reachable for as long as this watcher exists.
        private CFFileDescriptorCallBack noteExitCallback;

        public int ParentProcessId { get; private set; }

        public void Initialize() {
            // The library is loaded only to find the kCFRunLoopDefaultMode export, and the handle
            // is not freed.
            var lib = NativeLibrary.Load("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation");

            nint runLoopMode = NativeLibrary.GetExport(lib, "kCFRunLoopDefaultMode");
            // GetExport yields the address of the global variable, so one read is needed to get
            // the mode string it holds.
            runLoopMode = Marshal.ReadIntPtr(runLoopMode);

            // The same pid is both the reported ParentProcessId and the ident that the kqueue
            // filter watches.
            int ppid = getppid();
            ParentProcessId = ppid;

            int kq = kqueue();
            var change = new kevent_s(ident: ppid, filter: EVFILT_PROC,
                flags: EV_ADD | EV_ENABLE, fflags: NOTE_EXIT, data: 0, udata: IntPtr.Zero);
            // One change is registered and no events are requested, so this call returns without
            // waiting.
            kevent(kq, change, 1, null, 0, IntPtr.Zero);

            noteExitCallback = OnNoteExit;
            // Passing true for closeOnInvalidate means the kqueue descriptor is closed when
            // OnNoteExit invalidates this object.
            var f = CFFileDescriptorCreate(kCFAllocatorDefault, kq, true,
                noteExitCallback, IntPtr.Zero);
            // The read callback fires when the kqueue has a pending event, and with the one filter
            // registered that happens only once the parent exits.
            CFFileDescriptorEnableCallBacks(f, kCFFileDescriptorReadCallBack);

            var rls = CFFileDescriptorCreateRunLoopSource(kCFAllocatorDefault, f, 0);
            CFRunLoopAddSource(CFRunLoopGetMain(), rls, runLoopMode);
            // The run loop holds its own reference to the source, so the local one is released
            // right away.
            CFRelease(rls);
        }

        /// <summary>
        /// Reads the one pending exit event to drain the queue, then invalidates the descriptor,
        /// which closes the kqueue. It then releases the object created in Initialize and exits
        /// with code 0.
        /// </summary>
        private void OnNoteExit(nint fdref, uint callbackTypes, nint info) {
            var change = new kevent_s();
            kevent(CFFileDescriptorGetNativeDescriptor(fdref), null, 0, change, 1, IntPtr.Zero);
            CFFileDescriptorInvalidate(fdref);
            CFRelease(fdref);

            Environment.Exit(0);
        }
    }
}
