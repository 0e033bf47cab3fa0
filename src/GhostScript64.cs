/*
 * Runs one Ghostscript command line through the native API. CallAPI creates an interpreter
 * instance and copies each argument into a native UTF-8 buffer. It then initializes the
 * interpreter with those arguments, which performs the conversion. A negative result becomes an
 * ExternalException that carries the code. On every path the buffers are freed and the instance is
 * shut down.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace dralaNor
{
        internal class GhostScript64
        {
            /// <summary>
            /// Shared by all callers, so at most one native instance exists at a time across
            /// threads.
            /// </summary>
            private static object resourceLock = new object();

            public static void CallAPI(String[] args)
            {
                lock (resourceLock)
                {
                    IntPtr gsInstance;
                    NativeMethods.CreateAPIInstance(out gsInstance, IntPtr.Zero);

                    IntPtr[] argsPtr = new IntPtr[args.Length];
                    for (int i = 0; i < argsPtr.Length; i++)
                    {
                        argsPtr[i] = NativeMethods.NativeUtf8FromString(args[i]);
                    }

                    try
                    {
                        // Must run before InitAPI so the interpreter reads the argument
                        // buffers as UTF-8.
                        NativeMethods.SetEncoding(gsInstance, (int)GSEncodings.GS_ARG_ENCODING_UTF8);
                        int res = NativeMethods.InitAPI(gsInstance, args.Length, argsPtr);

                        if (res < 0)
                        {
                            throw new ExternalException("Ghostscript conversion error", res);
                        }
                    }
                    finally
                    {
                        for (int i = 0; i < argsPtr.Length; i++)
                        {
                            Marshal.FreeHGlobal(argsPtr[i]);
                        }

                        Cleanup(gsInstance);
                    }
                }
            }

           

           

            /// <summary>
            /// Exits the interpreter before deleting the instance.
            /// </summary>
            private static void Cleanup(IntPtr gsInstancePtr)
            {
                NativeMethods.ExitAPI(gsInstancePtr);
                NativeMethods.DeleteAPIInstance(gsInstancePtr);

            }
        }
    }
