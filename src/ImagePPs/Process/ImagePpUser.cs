/*
 * Wraps a UserResourceMsgImpl behind the ImagePP overrides and forwards every parameter read,
 * write, section query, clear and save to it under one lock, so calls from different threads don't
 * interleave on the resource's dictionaries. Initial must run before anything else, because it
 * creates the resource and builds its lookup cache, and every other member dereferences _resource.
 * Later Initial calls keep the same resource and only rebuild its cache. Edits made through
 * SetParameter stay in memory until SaveFile writes the chosen map.
 */
using System.Collections.Generic;
using Alsaren.DataManager.Process;
using Alsaren.Infrastructure;
using Alsaren.Infrastructure.Times;

namespace Alsaren.ImagePPs.Process
{
    public class ImagePpUser : ImagePP
    {
        /// <summary>
        /// One lock object serializes all use of _resource, including its lazy creation in Initial.
        /// </summary>
        private object _mutex = new object();
        /// <summary>
        /// Null until the first Initial call, then reused for the lifetime of this object.
        /// </summary>
        private UserResourceMsgImpl _resource;


        /// <summary>
        /// The resource method takes output before def, the reverse of this override's order, so
        /// keep the argument order straight when editing any scalar overload.
        /// </summary>
        public override bool GetParameter(string section, string paramName, double def, out double output)
        {
            lock (_mutex)
            {
                return _resource.GetParameter(section, paramName, out output, def);
            }
        }

        public override bool GetParameter(string section, string paramName, int def, out int output)
        {
            lock (_mutex)
            {
                return _resource.GetParameter(section, paramName, out output, def);
            }
        }

        public override bool GetParameter(string section, string paramName, bool def, out bool output)
        {
            lock (_mutex)
            {
                return _resource.GetParameter(section, paramName, out output, def);
            }
        }

        /// <summary>
        /// The list overloads hand output and def straight through in the same order, unlike the
        /// scalar overloads above.
        /// </summary>
        public override bool GetParameter(string section, string paramName, IList<int> output, IList<int> def)
        {
            lock (_mutex)
            {
                return _resource.GetParameter(section, paramName, output, def);
            }
        }

        public override bool GetParameter(string section, string paramName, IList<double> output, IList<double> def)
        {
            lock (_mutex)
            {
                return _resource.GetParameter(section, paramName, output, def);
            }
        }

        public override bool GetParameter(string section, string paramName, IList<float> output, IList<float> def)
        {
            lock (_mutex)
            {
                return _resource.GetParameter(section, paramName, output, def);
            }
        }

        public override bool GetParameter(string section, string paramName, IList<string> output, IList<string> def)
        {
            lock (_mutex)
            {
                return _resource.GetParameter(section, paramName, output, def);
            }
        }

        /// <summary>
        /// Returns the resource's result directly; def is passed on unchanged for the resource to
        /// fall back on.
        /// </summary>
        public override double GetValue(string section, string paramName, double def)
        {
            lock (_mutex)
            {
                return _resource.GetValue(section, paramName, def);
            }
        }

        public override float GetValue(string section, string paramName, float def)
        {
            lock (_mutex)
            {
                return _resource.GetValue(section, paramName, def);
            }
        }

        public override int GetValue(string section, string paramName, int def)
        {
            lock (_mutex)
            {
                return _resource.GetValue(section, paramName, def);
            }
        }

        public override bool GetValue(string section, string paramName, bool def)
        {
            lock (_mutex)
            {
                return _resource.GetValue(section, paramName, def);
            }
        }

        public override string GetValue(string section, string paramName, string def)
        {
            lock (_mutex)
            {
                return _resource.GetValue(section, paramName, def);
            }
        }

        public override int GetParamInArray(string section, string paramName, int pos, int def)
        {
            lock (_mutex)
            {
                return _resource.GetParamInArray(section, paramName, pos, def);
            }
        }

        public override double GetParamInArray(string section, string paramName, int pos, double def)
        {
            lock (_mutex)
            {
                return _resource.GetParamInArray(section, paramName, pos, def);
            }
        }

        public override bool GetParamInArray(string section, string paramName, int pos, bool def)
        {
            lock (_mutex)
            {
                return _resource.GetParamInArray(section, paramName, pos, def);
            }
        }

        /// <summary>
        /// Passes a null default; the overload it calls takes the lock, so this method doesn't take
        /// it itself.
        /// </summary>
        public override void GetParameter(string section, string paramName, List<int> list)
        {
            GetParameter(section, paramName, list, null);
        }

        /// <summary>
        /// The three arguments are only written to the log and select nothing; the method returns
        /// true on every path.
        /// </summary>
        public override bool Initial(string probeFamily = "", string probe = "", string application = "")
        {
            lock (_mutex)
            {
                // Started before the resource is built, so the logged time covers construction on
                // the first call as well as the cache rebuild.
                CpuClock clock = new CpuClock();
                // A repeat call keeps the existing resource, so its loaded files and any unsaved
                // in-memory edits survive; files are not re-read.
                if (_resource == null)
                {
                    _resource = new UserResourceMsgImpl();
                }
                // Required even right after construction, because the resource's constructor loads
                // the files but leaves its cache empty, and lookups read only the cache.
                _resource.CreateCache();
                Logger.ForceWriteLine("Initialize ImagePPUser, family:{0}, probe:{1}, app:{2}. {3:F1} ms spent", probeFamily, probe, application, clock.TotalMilliSeconds);

                return true;
            }
        }

        /// <summary>
        /// Left empty; nothing here releases _resource.
        /// </summary>
        protected override void OnDisposed()
        {
        }

        /// <summary>
        /// Removes the section from the chosen map only; the resource then rebuilds its cache from
        /// both maps.
        /// </summary>
        public void ClearSection(UserDefineMapTypes msgType, string sectionName)
        {
            lock (_mutex)
            {
                _resource.ClearSection(msgType, sectionName);
            }
        }

        /// <summary>
        /// The value is stored in memory as a string; nothing reaches disk until SaveFile is called
        /// for the same map type.
        /// </summary>
        public bool SetParameter(UserDefineMapTypes msgType, string sectionName, string paramName, string value)
        {
            lock (_mutex)
            {
                return _resource.SetStringValue(msgType, sectionName, paramName, value);
            }
        }

        /// <summary>
        /// Checks the merged cache, so this is true when either map has the parameter.
        /// </summary>
        public bool HasParam(string sectionName, string paramName)
        {
            lock (_mutex)
            {
                return _resource.HasParam(sectionName, paramName);
            }
        }

        public bool HasSection(string sectionName)
        {
            lock (_mutex)
            {
                return _resource.HasSection(sectionName);
            }
        }

        /// <summary>
        /// Writes only the chosen map; UserDefineMapTypes.None writes nothing.
        /// </summary>
        public void SaveFile(UserDefineMapTypes msgType)
        {
            lock (_mutex)
            {
                _resource.SaveFile(msgType);
            }
        }
    }
}
