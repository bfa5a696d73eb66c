/*
 * Asks the operating system's UserConsentVerifier to confirm the user and turns the outcome into a
 * HelloResult, using raw COM and WinRT calls instead of projected types. Request creates HSTRINGs
 * for the class name and prompt text, gets the interop activation factory and starts a
 * verification owned by the given window. It then hands the returned async operation to
 * WaitForAsync, which polls its IAsyncInfo status while Pump keeps the calling thread's dispatcher
 * running. On completion CallGetResults reads the raw enum value through the vtable and MapResult
 * folds it into the HelloResult values. Every handle acquired along the way is released in
 * Request's finally block, whichever exit is taken.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Threading;

namespace RdpManager.Services
{
    /// <summary>
    /// Wraps the Windows 10/11 <c>UserConsentVerifier</c> WinRT API (real Windows Hello) so the app can
    /// prompt for PIN / fingerprint / face. Uses <c>RoInitialize</c>,
    /// <c>RoGetActivationFactory</c> and the documented <c>IUserConsentVerifierInterop</c> COM interop,
    /// waiting for the WinRT async operation while the WPF UI thread stays pumping.
    /// </summary>
    public static class WindowsHello
    {
        /// <summary>
        /// Matches the ABI shape of GetResults: the object pointer as first argument, the enum
        /// result written through an out parameter, and an HRESULT returned, where negative means
        /// failure.
        /// </summary>
        private delegate int GetResultsProc(IntPtr thisPtr, out int result);

        /// <summary>
        /// Same IID as the attribute on IUserConsentVerifierInterop below, so
        /// RoGetActivationFactory hands back the factory already as that interface.
        /// </summary>
        private static readonly Guid InteropIid = new Guid("39E050C3-4E74-441A-8DC0-B81104DF949C");
        /// <summary>
        /// Same IID as the attribute on IAsyncInfo; WaitForAsync passes it to QueryInterface.
        /// </summary>
        private static readonly Guid AsyncInfoIid = new Guid("00000036-0000-0000-C000-000000000046");
        // Parameterised-interface GUID for IAsyncOperation<UserConsentVerificationResult>.
        private static readonly Guid AsyncOpIid = CreateAsyncOpIid();

        [ComImport]
        [Guid("00000036-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIInspectable)]
        private interface IAsyncInfo
        {
            uint Id { get; }
            int Status { get; }
            int ErrorCode { get; }
            void Cancel();
            void Close();
        }

        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIInspectable)]
        [Guid("39E050C3-4E74-441A-8DC0-B81104DF949C")]
        private interface IUserConsentVerifierInterop
        {
            /// <summary>
            /// PreserveSig keeps the HRESULT as the return value instead of letting the marshaller
            /// throw, so Request can map a failure to Unavailable itself.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            int RequestVerificationForWindowAsync(IntPtr appWindow, IntPtr message,
                [In] ref Guid riid, out IntPtr asyncOperation);
        }

        [DllImport("combase.dll", EntryPoint = "RoInitialize")]
        private static extern int RoInitialize(int initType);

        [DllImport("combase.dll", EntryPoint = "RoGetActivationFactory")]
        private static extern int RoGetActivationFactory(IntPtr activatableClassId, [In] ref Guid iid, out IntPtr factory);

        [DllImport("combase.dll", EntryPoint = "WindowsCreateString", CharSet = CharSet.Unicode)]
        private static extern int WindowsCreateString(string sourceString, int length, out IntPtr hstring);

        [DllImport("combase.dll", EntryPoint = "WindowsDeleteString")]
        private static extern int WindowsDeleteString(IntPtr hstring);

        /// <summary>
        /// Shows the Windows Hello prompt, owned by <paramref name="hwnd"/>, and
        /// blocks until the user verifies or cancels. Returns <see cref="HelloResult.Unavailable"/> when
        /// Hello is not set up on the device.
        /// </summary>
        public static HelloResult Request(IntPtr hwnd)
        {
            // Without an owner window no verification is attempted, and the result is Failed
            // rather than Unavailable.
            if (hwnd == IntPtr.Zero) return HelloResult.Failed;

            // All four handles start at zero so the finally block releases only what was actually
            // obtained, on every early return.
            IntPtr className = IntPtr.Zero;
            IntPtr message = IntPtr.Zero;
            IntPtr interopFactory = IntPtr.Zero;
            IntPtr asyncOp = IntPtr.Zero;

            try
            {
                // Its result is not checked, so the call goes on whatever mode the thread was
                // already initialised in.
                RoInitialize(1); // RO_INIT_MULTITHREADED

                className = CreateHString("Windows.Security.Credentials.UI.UserConsentVerifier");
                if (className == IntPtr.Zero) return HelloResult.Unavailable;

                Guid interopIid = InteropIid;
                int hr = RoGetActivationFactory(className, ref interopIid, out interopFactory);
                // A negative HRESULT or null factory is reported as Unavailable, not Failed.
                if (hr < 0 || interopFactory == IntPtr.Zero) return HelloResult.Unavailable;

                // Wraps the raw factory pointer in a runtime callable wrapper; a failed cast lands
                // in the InvalidCastException handler below.
                var interop = (IUserConsentVerifierInterop)Marshal.GetObjectForIUnknown(interopFactory);

                message = CreateHString("Unlock Dragon Remote Desktop");
                Guid opIid = AsyncOpIid;
                hr = interop.RequestVerificationForWindowAsync(hwnd, message, ref opIid, out asyncOp);
                if (hr < 0 || asyncOp == IntPtr.Zero) return HelloResult.Unavailable;

                // Blocks here, up to the two-minute deadline in WaitForAsync, while the prompt is
                // shown.
                int status = WaitForAsync(asyncOp);
                if (status == 2) return HelloResult.Canceled;
                // Status 3 and any other unexpected value end as Failed; only a completed
                // operation goes on to read the result.
                if (status != 1) return HelloResult.Failed;

                int result;
                hr = CallGetResults(asyncOp, out result);
                if (hr < 0) return HelloResult.Failed;
                return MapResult(result);
            }
            catch (COMException)
            {
                // COM failures thrown by the wrapper calls read as Unavailable, the same as the
                // HRESULT checks above.
                return HelloResult.Unavailable;
            }
            catch (InvalidCastException)
            {
                return HelloResult.Unavailable;
            }
            finally
            {
                // Releases in reverse order of acquisition; HSTRINGs are freed with
                // WindowsDeleteString, COM pointers with Marshal.Release.
                if (asyncOp != IntPtr.Zero) Marshal.Release(asyncOp);
                if (interopFactory != IntPtr.Zero) Marshal.Release(interopFactory);
                if (message != IntPtr.Zero) WindowsDeleteString(message);
                if (className != IntPtr.Zero) WindowsDeleteString(className);
            }
        }

        private static HelloResult MapResult(int value)
        {
            // 0=Verified, 1=DeviceNotPresent, 2=NotConfiguredForUser, 3=DisabledByPolicy,
            // 4=DeviceBusy, 5=RetriesExhausted, 6=Canceled.
            if (value == 0) return HelloResult.Verified;
            // RetriesExhausted is treated as a cancel, so the caller sees the same result as when
            // the user dismisses the prompt.
            if (value == 6 || value == 5) return HelloResult.Canceled;
            if (value == 1 || value == 2 || value == 3 || value == 4) return HelloResult.Unavailable;
            return HelloResult.Failed;
        }

        /// <summary>Waits for the WinRT async operation to leave the Started state, then cancels on timeout.</summary>
        /// <returns>1 = Completed, 2 = Canceled or timed out, 3 = Error or no IAsyncInfo.</returns>
        private static int WaitForAsync(IntPtr asyncOp)
        {
            Guid iid = AsyncInfoIid;
            IntPtr info;
            // The IAsyncInfo pointer returned here carries its own reference, which the finally
            // block releases.
            int hr = Marshal.QueryInterface(asyncOp, ref iid, out info);
            if (hr < 0 || info == IntPtr.Zero) return 3;

            try
            {
                var asyncInfo = (IAsyncInfo)Marshal.GetObjectForIUnknown(info);
                DateTime deadline = DateTime.UtcNow.AddMinutes(2);
                while (DateTime.UtcNow < deadline)
                {
                    int status = asyncInfo.Status;
                    if (status != 0)
                    {
                        // 1=Completed 2=Canceled 3=Error
                        return status;
                    }
                    // Status 0 means still running; each pass lets the dispatcher work instead of
                    // freezing the thread.
                    Pump();
                }
                // Timed out: cancel the operation and report canceled.
                asyncInfo.Cancel();
                // A timeout therefore reaches Request as Canceled, the same as a user cancel.
                return 2;
            }
            finally
            {
                Marshal.Release(info);
            }
        }

        private static void Pump()
        {
            // FromThread returns null for a thread without a dispatcher, which then falls back to
            // sleeping 50 ms per poll.
            Dispatcher dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            if (dispatcher != null)
            {
                var frame = new DispatcherFrame();
                // The Background-priority callback ends the nested frame, so PushFrame returns
                // once queued work of higher priority, such as input and rendering, has run.
                dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate { frame.Continue = false; }));
                Dispatcher.PushFrame(frame);
            }
            else
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>Calls IAsyncOperation&lt;UserConsentVerificationResult&gt;::GetResults via the vtable (slot 8).</summary>
        private static int CallGetResults(IntPtr asyncOp, out int result)
        {
            result = 0;
            IntPtr vtable = Marshal.ReadIntPtr(asyncOp);
            // Slots 0 to 5 belong to IUnknown and IInspectable and 6 and 7 to the Completed setter
            // and getter, which puts GetResults at slot 8; the byte offset is 8 × 8 = 64 in a
            // 64-bit process.
            IntPtr slot = Marshal.ReadIntPtr(vtable, 8 * IntPtr.Size);
            var getResults = (GetResultsProc)Marshal.GetDelegateForFunctionPointer(slot, typeof(GetResultsProc));
            return getResults(asyncOp, out result);
        }

        private static IntPtr CreateHString(string value)
        {
            IntPtr hstring;
            // A failed creation yields IntPtr.Zero, which Request treats as Unavailable.
            int hr = WindowsCreateString(value, value == null ? 0 : value.Length, out hstring);
            return hr < 0 ? IntPtr.Zero : hstring;
        }

        /// <summary>
        /// Parameterised-interface IID for IAsyncOperation&lt;UserConsentVerificationResult&gt;: a
        /// name-based v5 UUID over the pinterface signature, per the Windows.Foundation IID rules.
        /// </summary>
        private static Guid CreateAsyncOpIid()
        {
            string signature = "pinterface({9fc2b0bb-e446-44e2-aa61-9cab8f636af2};enum(Windows.Security.Credentials.UI.UserConsentVerificationResult;i4))";
            // Namespace for Windows pinterface IID derivation (from the Windows Runtime metadata rules).
            Guid ns = new Guid("d57af411-737b-c042-abae-878b1e16adee");
            // ToByteArray writes the first three fields little-endian; these exact bytes are
            // hashed ahead of the UTF-8 signature.
            byte[] nsBytes = ns.ToByteArray();
            byte[] name = Encoding.UTF8.GetBytes(signature);

            byte[] buffer = new byte[nsBytes.Length + name.Length];
            Buffer.BlockCopy(nsBytes, 0, buffer, 0, nsBytes.Length);
            Buffer.BlockCopy(name, 0, buffer, nsBytes.Length, name.Length);

            byte[] hash;
            using (SHA1 sha1 = SHA1.Create())
            {
                // SHA-1 yields 20 bytes; only the first 16 become the GUID.
                hash = sha1.ComputeHash(buffer);
            }

            // Swap the first three fields' endianness: GUID byte layout is (Data1 LE, Data2 LE, Data3 LE, Data4 raw).
            byte temp = hash[0];
            // Reverses bytes 0 to 3, then 4 and 5, then 6 and 7, so that the Guid(byte[])
            // constructor, which reads those fields little-endian, keeps the hash's byte order in
            // the textual GUID.
            hash[0] = hash[3];
            hash[3] = temp;
            temp = hash[1];
            hash[1] = hash[2];
            hash[2] = temp;
            temp = hash[4];
            hash[4] = hash[5];
            hash[5] = temp;
            temp = hash[6];
            hash[6] = hash[7];
            // Variant: SHA-1 name UUID per RFC 4122 v5 (version 5, variant 10xxxxxx).
            hash[7] = (byte)((temp & 0x0F) | 0x50);
            // After the swap byte 7 holds the former byte 6, its high nibble replaced by the
            // version 5; byte 8 gets its top two bits forced to binary 10.
            hash[8] = (byte)((hash[8] & 0x3F) | 0x80);

            var buf = new byte[16];
            Buffer.BlockCopy(hash, 0, buf, 0, 16);
            return new Guid(buf);
        }
    }
}
