/*
 * Abstract base for looking up typed settings by section and tag, where each lookup carries a
 * caller-supplied default. Subclasses own a native handle in _pThis and implement the lookups
 * against it. Dispose calls OnDisposed at most once, because the _disposed flag is set before that
 * call, so repeated Dispose calls release the handle only once.
 */
using System;
using System.Collections.Generic;

namespace Alsaren.DataManager.Process {
    public abstract class ImagePP : IDisposable {
        /// <summary>
        /// Set by subclasses; Handle exposes it. Both native subclasses reset it to IntPtr.Zero
        /// when disposed.
        /// </summary>
        protected IntPtr _pThis;

        public IntPtr Handle { get { return _pThis; } }

        /// <summary>
        /// Set to true before OnDisposed runs, so a second Dispose call skips the subclass cleanup.
        /// </summary>
        private bool _disposed;

        public abstract bool GetParameter(string section, string tag, double def, out double output);
        public abstract bool GetParameter(string section, string tag, int def, out int output);
        public abstract bool GetParameter(string section, string tag, bool def, out bool output);

        /// <summary>
        /// In the list overloads the output comes before the default, which is the reverse of the
        /// scalar overloads above.
        /// </summary>
        public abstract bool GetParameter(string section, string tag, IList<int> output, IList<int> def);
        public abstract bool GetParameter(string section, string tag, IList<double> output, IList<double> def);
        public abstract bool GetParameter(string section, string tag, IList<float> output, IList<float> def);
        public abstract bool GetParameter(string section, string tag, IList<string> output, IList<string> def);

        public abstract double GetValue(string section, string tag, double def);
        public abstract float GetValue(string section, string tag, float def);
        public abstract int GetValue(string section, string tag, int def);
        public abstract bool GetValue(string section, string tag, bool def);
        public abstract string GetValue(string section, string tag, string def);

        /// <summary>
        /// Reads the element at index pos of an array-valued tag and returns the value directly,
        /// with no success flag.
        /// </summary>
        public abstract int GetParamInArray(string section, string tag, int pos, int def);
        public abstract double GetParamInArray(string section, string tag, int pos, double def);
        public abstract bool GetParamInArray(string section, string tag, int pos, bool def);

        public abstract void GetParameter(string section, string tag, List<int> List);
        public abstract bool Initial(string probeFamily = "", string probe = "", string application = "");

        public void Dispose() {
            if (!_disposed) {
                this._disposed = true;
                OnDisposed();
            }
        }

        protected abstract void OnDisposed();
    }
}
