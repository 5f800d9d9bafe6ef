/*
 * The interop runtime fetches the single shared instance through GetInstance, whatever cookie it
 * passes, and calls the conversion and cleanup methods around each native call, so the class keeps
 * no per-call state.
 */
using System;
using System.Runtime.InteropServices;

namespace Pelvevel.Messaging.RecallService {
    /// <summary>
    /// Hands a string to native code as NUL-terminated UTF-8 and frees it afterwards.
    /// </summary>
    public class UTF8Marshaler : ICustomMarshaler {
        private static readonly UTF8Marshaler _instance = new UTF8Marshaler();

        public static ICustomMarshaler GetInstance(string cookie) {
            return _instance;
        }

        public IntPtr MarshalManagedToNative(object managedObj) {
            return Marshal.StringToCoTaskMemUTF8((string)managedObj);
        }

        public object MarshalNativeToManaged(IntPtr pNativeData) {
            return Marshal.PtrToStringUTF8(pNativeData);
        }

        public void CleanUpNativeData(IntPtr pNativeData) {
            Marshal.FreeCoTaskMem(pNativeData);
        }

        public void CleanUpManagedData(object managedObj) {
        }

        /// <summary>
        /// -1 marks the native form as variable-length, since a UTF-8 string's size depends on its
        /// text.
        /// </summary>
        public int GetNativeDataSize() {
            return -1;
        }
    }
}
