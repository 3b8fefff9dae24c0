/*
 * Binds ImagePP to a native shared library through P/Invoke. The constructor creates the native
 * object and stores its handle, and Initial loads settings for a probe family, probe and
 * application. Each getter then passes that handle with the section and tag. When the native side
 * returns buffers, such as arrays or strings, they are copied into managed lists or strings first
 * and then released with IMGPP_Free. OnDisposed deletes the native object and zeroes the handle,
 * so later calls pass IntPtr.Zero.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Alsaren.DataManager.Process {
    public class ImagePPNative : ImagePP {
        /// <summary>
        /// Resolved by the runtime on the first call into any of these imports, not when the class
        /// loads.
        /// </summary>
        private const string libName = "libAlsaren_ImagePPMsg_Native.so";

        [DllImport(libName, CharSet = CharSet.Ansi)]
        private static extern IntPtr IMGPP_Create();

        [DllImport(libName, CharSet = CharSet.Ansi)]
        private static extern void IMGPP_Delete(IntPtr pThis);

        /// <summary>
        /// bool results use default P/Invoke marshaling as a 4-byte BOOL, so any nonzero native
        /// return reads as true.
        /// </summary>
        [DllImport(libName, CharSet = CharSet.Ansi)]
        private static extern bool IMGPP_Initial(IntPtr pThis, string probefamily,
            string probe, string app);

        [DllImport(libName, CharSet = CharSet.Ansi)]
        private static extern bool IMGPP_GetParameter(IntPtr pThis, int sectionName,
            int paramName, string defaulValue, int builderLen,
            [Out] StringBuilder output);

        [DllImport(libName, CharSet = CharSet.Ansi)]
        private static extern bool IMGPP_GetParamInArray(IntPtr pThis, int sectionName,
            int paramName, int pos, string defaulValue, int builderLen,
            [Out] StringBuilder output);

        [DllImport(libName, CharSet = CharSet.Ansi)]
        private static extern bool IMGPP_GetDoubleParam(IntPtr pThis, string section,
            string tag, double def, out double output);

        [DllImport(libName, CharSet = CharSet.Ansi)]
        private static extern bool IMGPP_GetIntParam(IntPtr pThis, string section,
            string tag, int def, out int output);

        [DllImport(libName, CharSet = CharSet.Ansi)]
        private static extern bool IMGPP_GetBoolParam(IntPtr pThis, string section,
            string tag, bool def, out bool output);

        /// <summary>
        /// On success the native side fills output with a pointer to an ANSI string, which this
        /// class frees with IMGPP_Free after copying it.
        /// </summary>
        [DllImport(libName, CharSet = CharSet.Ansi)]
        private static extern bool IMGPP_GetStrParam(IntPtr pThis, string section,
            string tag, string def, ref IntPtr output);

        [DllImport(libName, CharSet = CharSet.Ansi)]
        private static extern Int32 IMGPP_GetIntParamInArray(IntPtr pThis, string section,
            string tag, int pos, int def);

        [DllImport(libName, CharSet = CharSet.Ansi)]
        private static extern double IMGPP_GetDoubleParamInArray(IntPtr pThis, string section,
            string tag, int pos, double def);

        [DllImport(libName, CharSet = CharSet.Ansi)]
        private static extern bool IMGPP_GetBoolParamInArray(IntPtr pThis, string section,
            string tag, int pos, bool def);

        /// <summary>
        /// Returns a native array pointer plus its element count; the caller copies the elements
        /// and then frees the pointer.
        /// </summary>
        [DllImport(libName, CharSet = CharSet.Ansi)]
        private static extern bool IMGPP_GetIntColl(IntPtr pThis, string section,
            string tag, out IntPtr intArray, out Int32 num);

        [DllImport(libName, CharSet = CharSet.Ansi)]
        private static extern bool IMGPP_GetDoubleColl(IntPtr pThis, string section,
            string tag, out IntPtr doubleArray, out Int32 num);

        /// <summary>
        /// Despite the out parameters, the caller reads strArray as one ANSI string with '#'
        /// between items and ignores num.
        /// </summary>
        [DllImport(libName, CharSet = CharSet.Ansi)]
        private static extern bool IMGPP_GetStrColl(IntPtr pThis, string section,
            string tag, out IntPtr strArray, out Int32 num);

        /// <summary>
        /// Releases the buffers handed back by the collection and string getters; it is called only
        /// after their contents have been copied.
        /// </summary>
        [DllImport(libName)]
        private static extern bool IMGPP_Free(IntPtr ptr);

        /// <summary>
        /// The native call writes output directly and its success flag is returned as is; whether
        /// output holds def on a miss depends on the native side.
        /// </summary>
        public override bool GetParameter(string section, string tag, double def, out double output) {
            return IMGPP_GetDoubleParam(_pThis, section, tag, def, out output);
        }

        public override bool GetParameter(string section, string tag, int def, out int output) {
            return IMGPP_GetIntParam(_pThis, section, tag, def, out output);
        }

        public override bool GetParameter(string section, string tag, bool def, out bool output) {
            return IMGPP_GetBoolParam(_pThis, section, tag, def, out output);
        }

        /// <summary>
        /// output is cleared first, so it ends up holding exactly count native values on success, a
        /// copy of def on a miss, or nothing when def is null. The pointer walk reads count
        /// consecutive ints.
        /// </summary>
        public override unsafe bool GetParameter(string section, string tag, IList<int> output, IList<int> def) {
            output.Clear();

            IntPtr intArrayPtr;
            int count;
            if (IMGPP_GetIntColl(_pThis, section, tag, out intArrayPtr, out count)) {
                var a = (int*)intArrayPtr.ToPointer();
                for (int i = 0; i < count; i++) {
                    output.Add(*a);
                    a++;
                }

                // Freed only after every element has been copied into output, since the list holds
                // copies and not the native memory.
                IMGPP_Free(intArrayPtr);
                return true;
            }
            // A null def leaves output empty while still returning false.
            if (def != null) {
                foreach (var a in def) {
                    output.Add(a);
                }
            }
            return false;
        }

        /// <summary>
        /// Same clear, copy, free and fallback pattern as the int overload, over a native double
        /// array.
        /// </summary>
        public override unsafe bool GetParameter(string section, string tag, IList<double> output, IList<double> def) {
            output.Clear();

            IntPtr doubleArrayPtr;
            Int32 count;
            if (IMGPP_GetDoubleColl(_pThis, section, tag, out doubleArrayPtr, out count)) {
                var a = (double*)doubleArrayPtr.ToPointer();
                for (int i = 0; i < count; i++) {
                    output.Add(*a);
                    a++;
                }
                IMGPP_Free(doubleArrayPtr);
                return true;
            } else {
                if (def != null) {
                    foreach (double e in def) {
                        output.Add(e);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Reads the same double collection and narrows each element, so 0.1 is stored as the
        /// nearest float, about 0.100000001.
        /// </summary>
        public override unsafe bool GetParameter(string section, string tag, IList<float> output, IList<float> def) {
            output.Clear();
            IntPtr doubleArrayPtr;
            Int32 count;
            if (IMGPP_GetDoubleColl(_pThis, section, tag, out doubleArrayPtr, out count)) {
                var d = (double*)doubleArrayPtr.ToPointer();
                for (int i = 0; i < count; i++) {
                    output.Add((float)*d);
                    d++;
                }
                IMGPP_Free(doubleArrayPtr);
                return true;
            } else {
                if (def != null) {
                    foreach (float e in def) {
                        output.Add(e);
                    }
                }
                return false;
            }
        }

        public override bool GetParameter(string section, string tag, IList<string> output, IList<string> def) {
            output.Clear();

            IntPtr strArrayPtr;
            Int32 count;
            if (IMGPP_GetStrColl(_pThis, section, tag, out strArrayPtr, out count)) {
                // The string is copied before the free, because the pointer is invalid afterwards.
                string temp = Marshal.PtrToStringAnsi(strArrayPtr);
                IMGPP_Free(strArrayPtr);
                // Empty pieces are dropped, so "a##b#" gives ["a","b"]. An empty native string
                // still returns true with an empty output.
                string[] parts = temp.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string s in parts) {
                    output.Add(s);
                }
                return true;
            } else {
                if (def != null) {
                    foreach (string e in def) {
                        output.Add(e);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// On failure def is returned and whatever the native call put in data is ignored.
        /// </summary>
        public override double GetValue(string section, string tag, double def) {
            double data;
            if (IMGPP_GetDoubleParam(_pThis, section, tag, def, out data))
                return data;
            return def;
        }

        /// <summary>
        /// The float default is widened to double for the call, and the result is narrowed back to
        /// float.
        /// </summary>
        public override float GetValue(string section, string tag, float def) {
            double data;
            if (IMGPP_GetDoubleParam(_pThis, section, tag, def, out data))
                return (float)data;
            return def;
        }

        public override int GetValue(string section, string tag, int def) {
            int data;
            if (IMGPP_GetIntParam(_pThis, section, tag, def, out data))
                return data;
            return def;
        }

        public override bool GetValue(string section, string tag, bool def) {
            bool data;
            if (IMGPP_GetBoolParam(_pThis, section, tag, def, out data))
                return data;
            return def;
        }

        public override string GetValue(string section, string tag, string def) {
            IntPtr ptr = IntPtr.Zero;
            // ptr starts at zero; only on success is a string copied and its native buffer freed.
            if (IMGPP_GetStrParam(_pThis, section, tag, def, ref ptr)) {
                string data = Marshal.PtrToStringAnsi(ptr);
                IMGPP_Free(ptr);
                return data;
            }
            return def;
        }

        /// <summary>
        /// The native result is returned unchecked; these array-element getters have no success
        /// flag.
        /// </summary>
        public override int GetParamInArray(string section, string tag, int pos, int def) {
            return IMGPP_GetIntParamInArray(_pThis, section, tag, pos, def);
        }

        public override double GetParamInArray(string section, string tag, int pos, double def) {
            return IMGPP_GetDoubleParamInArray(_pThis, section, tag, pos, def);
        }

        public override bool GetParamInArray(string section, string tag, int pos, bool def) {
            return IMGPP_GetBoolParamInArray(_pThis, section, tag, pos, def);
        }

        /// <summary>
        /// Delegates with a null default, so a miss leaves List empty; the success flag is
        /// discarded.
        /// </summary>
        public override void GetParameter(string section, string tag, List<int> List) {
            GetParameter(section, tag, List, null);
        }

        /// <summary>
        /// The handle is taken as returned; the getters do not check whether it is zero.
        /// </summary>
        public ImagePPNative() {
            _pThis = IMGPP_Create();
        }

        public override bool Initial(string probeFamily = "", string probe = "", string application = "") {
            return IMGPP_Initial(_pThis, probeFamily, probe, application);
        }

        /// <summary>
        /// The field is zeroed before the delete, so Handle never exposes a pointer that has
        /// already been deleted.
        /// </summary>
        protected override void OnDisposed() {
            if (_pThis != IntPtr.Zero) {
                IntPtr handle = _pThis;
                _pThis = IntPtr.Zero;
                IMGPP_Delete(handle);
            }
        }
    }
}
