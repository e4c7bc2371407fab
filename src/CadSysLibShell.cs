/*
 * Wraps a native CAD engine library in a disposable .NET class. The constructor creates one engine
 * handle, and each public method passes that handle and its arguments to a matching exported
 * function. Strings are sent as ANSI text, and GetVars returns a VARIANT that is converted to a
 * string. Dispose closes the handle, or the finalizer does if Dispose was never called. A delegate
 * given to SetValueChangedReCall is kept in a field and also passed to the native side as a
 * stdcall callback.
 */
using System.Runtime.InteropServices;
using System;

namespace CadSysLibShell
{
    public class CadSysLibShell : IDisposable
    {
        /// <summary>
        /// The DLL is located by the normal Windows loader search the first time any of these
        /// imports is called, not when the class is constructed.
        /// </summary>
        private const string _fileDll = "CadSysLib.dll";

        /// <summary>
        /// This is the engine handle created in the constructor. Every native call passes it, so it
        /// must stay valid until Dispose or the finalizer closes it.
        /// </summary>
        private int CadSysLibHandle;

        /// <summary>
        /// Holding the callback here keeps the delegate reachable as long as the shell is; the
        /// function pointer marshalled to native code does not keep it alive on its own.
        /// </summary>
        private CadSysValueChangedReCall valueChangedReCall;

        /// <summary>
        /// Set before closing, so a second Dispose call does nothing.
        /// </summary>
        private bool disposed;

        //DLL定义
        [DllImport(_fileDll, EntryPoint = "CreateCadSys", CallingConvention = CallingConvention.StdCall)]
        private static extern int _CreateCadSys(int aKind);

        [DllImport(_fileDll, EntryPoint = "CloseCadSys", CallingConvention = CallingConvention.StdCall)]
        private static extern void _CloseCadSys(int aHD);

        /// <summary>
        /// Because the charset is Ansi, strings are converted to the system code page, and
        /// characters it cannot represent do not pass through unchanged.
        /// </summary>
        [DllImport(_fileDll, EntryPoint = "CadSysShowOn", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern void _CadSysShowOn(int aHD, IntPtr aParent, string aParams);

        [DllImport(_fileDll, EntryPoint = "CadSysReAlignView", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern void _CadSysReAlignView(int aHD);

        [DllImport(_fileDll, EntryPoint = "CadSysLoadFile", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern void _CadSysLoadFile(int aHD, string FileName);

        [DllImport(_fileDll, EntryPoint = "CadSysSetVars", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern void _CadSysSetVars(int aHD, string aVars, Boolean DoRepaint);

        /// <summary>
        /// The object out parameter is marshalled as a VARIANT, and Boolean as a four-byte Win32
        /// BOOL.
        /// </summary>
        [DllImport(_fileDll, EntryPoint = "CadSysGetVars", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Boolean _CadSysGetVars(int aHD, [MarshalAs(UnmanagedType.Struct)] out object aKeyValues, Boolean IsOnlyDefaultValues);

        [DllImport(_fileDll, EntryPoint = "CadSysFirstEdit", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern void CadSysFirstEdit(int aHD);

        [DllImport(_fileDll, EntryPoint = "CadSysCancelEdit", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern void CadSysCancelEdit(int aHD);

        [DllImport(_fileDll, EntryPoint = "CadSysEndEdit", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern void CadSysEndEdit(int aHD);

        [DllImport(_fileDll, EntryPoint = "CadSysSetValueChangedReCall", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern void _CadSysSetValueChangedReCall(int aHD, CadSysValueChangedReCall aReCall);


        //初始化
        public CadSysLibShell()
        {
            // The handle is stored exactly as returned, and every later call passes it on
            // unchecked.
            CadSysLibHandle = _CreateCadSys(0);
        }

        //释放
        ~CadSysLibShell()
        {
            // This runs on the finalizer thread at an unpredictable time, and only for a shell
            // that was not disposed.
            _CloseCadSys(CadSysLibHandle);
        }

        //关闭
        public void Dispose()
        {
            // Closes the engine on the caller's thread, once; the handle may already serve
            // another shell after that.
            if (!disposed)
            {
                disposed = true;
                _CloseCadSys(CadSysLibHandle);
                // Once the handle is closed here, the finalizer must not close it a second time.
                GC.SuppressFinalize(this);
            }
        }

        //加载文件
        public void LoadFile(string FileName)
        {
            _CadSysLoadFile(CadSysLibHandle, FileName);
        }
        //显示
        public void ShowOn(IntPtr aParent, string aParams)
        {
            _CadSysShowOn(CadSysLibHandle, aParent, aParams);
        }
        //重新对齐
        public void ReAlignView()
        {
            _CadSysReAlignView(CadSysLibHandle);
        }

        //设置变量值
        public void SetVars(string aVars, Boolean DoRepaint)
        {
            _CadSysSetVars(CadSysLibHandle, aVars, DoRepaint);
        }

        //获取所有变量值
        public string GetVars()
        {
            object keyValues;
            // Passes false for IsOnlyDefaultValues, matching this method's stated aim of returning
            // all variables.
            if (_CadSysGetVars(CadSysLibHandle, out keyValues, false))
            {
                // Convert.ToString gives an empty string for a null VARIANT result, so both paths
                // can return "".
                return Convert.ToString(keyValues);
            }
            return "";
        }

        //编辑开始
        public void FirstEdit()
        {
            CadSysFirstEdit(CadSysLibHandle);
        }

        //取消编辑
        public void CancelEdit()
        {
            CadSysCancelEdit(CadSysLibHandle);
        }

        //编辑结束
        public void EndEdit()
        {
            CadSysEndEdit(CadSysLibHandle);
        }

        //变量值变化回调处理
        public void SetValueChangedReCall(CadSysValueChangedReCall aReCall)
        {
            // The field is set before the native registration, so the delegate is already held
            // when the native side receives it.
            valueChangedReCall = aReCall;
            _CadSysSetValueChangedReCall(CadSysLibHandle, aReCall);
        }

    }

    /// <summary>
    /// The string parameters use the default ANSI marshalling, and StdCall must match how the
    /// native side calls the pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void CadSysValueChangedReCall(string aKey, string aValue);
}
