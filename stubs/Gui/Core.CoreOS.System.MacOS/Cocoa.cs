// Stands in for the OS layer's macOS bindings (Core.CoreOS.System.MacOS.Cocoa): the CoreFoundation, LaunchServices
// and Objective-C calls the IDE makes on a Mac, bound to the system's own libraries (used only when the IDE runs on
// macOS).
using System.Runtime.InteropServices;

namespace Core.CoreOS.System.MacOS
{
    public static class Cocoa
    {
        private const string CoreFoundation = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
        private const string CoreServices = "/System/Library/Frameworks/CoreServices.framework/CoreServices";
        private const string ObjC = "/usr/lib/libobjc.dylib";

        [DllImport(CoreServices)]
        public static extern IntPtr LSCopyAllHandlersForURLScheme(IntPtr _scheme);

        [DllImport(CoreFoundation)]
        private static extern IntPtr CFStringCreateWithCharacters(IntPtr _allocator, [MarshalAs(UnmanagedType.LPWStr)] string _chars, long _length);

        [DllImport(CoreFoundation, EntryPoint = "CFArrayGetCount")]
        private static extern long CFArrayGetCountNative(IntPtr _array);

        [DllImport(CoreFoundation)]
        public static extern IntPtr CFArrayGetValueAtIndex(IntPtr _array, long _index);

        [DllImport(CoreFoundation)]
        private static extern long CFStringGetLength(IntPtr _string);

        [DllImport(CoreFoundation)]
        private static extern void CFStringGetCharacters(IntPtr _string, CFRange _range, [Out] char[] _buffer);

        [DllImport(ObjC, EntryPoint = "objc_getClass")]
        public static extern IntPtr GetClass(string _name);

        [DllImport(ObjC, EntryPoint = "sel_registerName")]
        public static extern IntPtr GetSelector(string _name);

        [DllImport(ObjC, EntryPoint = "objc_msgSend")]
        public static extern IntPtr SendIntPtr(IntPtr _receiver, IntPtr _selector);

        [DllImport(ObjC, EntryPoint = "objc_msgSend")]
        public static extern IntPtr SendIntPtr(IntPtr _receiver, IntPtr _selector, IntPtr _argument);

        [StructLayout(LayoutKind.Sequential)]
        private struct CFRange
        {
            public long location;
            public long length;
        }

        [DllImport(CoreFoundation)]
        public static extern void CFRelease(IntPtr _object);

        /// <summary>An NSString of the text (toll-free bridged with CFString).</summary>
        public static IntPtr ToNSString(string _text) => StringToCFString(_text);

        public static IntPtr StringToCFString(string _text) => CFStringCreateWithCharacters(IntPtr.Zero, _text, _text.Length);

        public static int CFArrayGetCount(IntPtr _array) => (int)CFArrayGetCountNative(_array);

        public static string CFStringToString(IntPtr _string)
        {
            if (_string == IntPtr.Zero)
                return null;
            long length = CFStringGetLength(_string);
            var buffer = new char[length];
            CFStringGetCharacters(_string, new CFRange { location = 0, length = length }, buffer);
            return new string(buffer);
        }
    }
}
