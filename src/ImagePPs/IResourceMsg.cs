/*
 * Defines the abstract lookup contract for imaging parameters and builds typed reads on top of one
 * primitive. A subclass supplies GetStringValue, which finds a raw string by section path and
 * parameter name. GetValue and both GetParameter overloads turn that string into T through
 * ConverterManager<T>.Convert. GetParamInArray reads the value as a whitespace-separated list and
 * converts one element. Each read falls back to the caller's default when the string is missing or
 * conversion throws, and logs the miss. The three Update methods let callers switch the probe
 * family, probe or application that values come from.
 */
using System;
using System.Collections.Generic;
using Alsaren.DataManager.Base;
using Alsaren.Infrastructure;

namespace Alsaren.ImagePPs
{
    public abstract class IResourceMsg
    {
        /// <summary>
        /// Gates the not-found log lines written through Logger.WriteLineErrorIf; conversion
        /// exceptions are logged with WriteLineError whatever its value.
        /// </summary>
        readonly bool _debugIt;
        #region ImagePP Msg
        private enum DataFormatType
        {
            TxtFile,
            BinFile,
        }       
        public abstract bool UpdateProbeFamily(string probeFamily);

        public abstract bool UpdateProbe(string probeName);

        public abstract bool UpdateApp(string appName);

        protected abstract bool GetStringValue(string rootSection, string paramName, out string output);

        protected virtual void OnDisposed()
        {

        }

        /// <summary>
        /// 断言获得参数，无论是否获得都有返回值，该值或者是缺省值，或者是资源ImagePP对应的值
        /// </summary>
        public T GetValue<T>(string sectionName, string paramName, T defaulValue)
        {
            T output;
            // The bool result only decides whether to log, because output already holds either the
            // converted value or defaulValue. So a caller of GetValue cannot tell a stored value
            // equal to the default from a miss.
            var ret = GetParameter(sectionName, paramName, out output, defaulValue);
            if (!ret)
            {
                Logger.WriteLineErrorIf(_debugIt, "ImagePP.GetValue({0}.{1}, def:{2}). not found", sectionName, paramName, defaulValue);
            }

            return output;
        }

        public bool GetParameter<T>(String sectionName, String paramName, out T output, T defaulValue)
        {
            output = default(T);
            String strOutput;
            bool ret = false;

            ret = GetStringValue(sectionName, paramName, out strOutput);

            if (ret)
            {
                if (ConverterManager<T>.Convert != null)
                {
                    // A conversion exception is logged and turned into a miss, so a malformed
                    // value, such as text for an int parameter, yields defaulValue.
                    try
                    {
                        output = ConverterManager<T>.Convert(strOutput);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLineError("ImagePP.GetParameter({0}.{1}, def:{2}) failed. ex:{3}",
                                              sectionName, paramName, defaulValue, ex.Message);
                        ret = false;
                    }
                }
            }

            // Not-found and failed conversion both end here; the method still returns false so
            // callers can tell that the default was used.
            if (!ret)
            {
                Logger.WriteLineErrorIf(_debugIt, "ImagePP.GetParameter({0}.{1}, def:{2}). not found", sectionName, paramName, defaulValue);
                output = defaulValue;
            }

            return ret;
        }
        private IList<T> ToVector<T>(string value)
        {
            // Tokens are split on spaces and tabs with empty entries removed, so "1  2\t3" gives
            // three items. A converter exception for any token is not caught here and reaches the
            // caller.
            var strInput = value.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var ret = new List<T>();

            if (ConverterManager<T>.Convert != null)
            {
                for (int i = 0; i < strInput.Length; i++)
                {
                    ret.Add(ConverterManager<T>.Convert(strInput[i]));
                }
            }

            return ret;
        }

        public bool GetParameter<T>(String sectionName, String paramName, IList<T> output, IList<T> defaulValue)
        {
            if (output == null)
            {
                throw new InvalidOperationException("output shall not be null");
            }
            if (defaulValue != null)
            {
                //如果defaulValue是本effect自身的effmsg中的参数，会将该effmsg中的param清空。所以这里必须先拷贝出来一份，保证清空ouput时，不会影响defaulValue。
                defaulValue = new List<T>(defaulValue);
            }
            // Any previous contents of output are replaced, never merged with the new values.
            if (output.Count != 0)
                output.Clear();

            String strInput;
            bool ret = false;
            try
            {
                ret = GetStringValue(sectionName, paramName, out strInput);

                if (ret)
                {
                    var outputValues = ToVector<T>(strInput);
                    for (var i = 0; i < outputValues.Count; i++)
                    {
                        output.Add(outputValues[i]);
                    }

                    if (defaulValue != null)
                    {
                        // Padding starts at the number of parsed values. With value "1 2" and
                        // defaults [9, 9, 9, 9] the result is [1, 2, 9, 9]; when the file has at
                        // least as many tokens as defaults, nothing is added.
                        for (var i = output.Count; i < defaulValue.Count; i++)
                        {
                            output.Add(defaulValue[i]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret = false;
                Logger.WriteLineError("ImagePP.GetParameter({0}.{1}) failed, default will be used. ex:{2}",
                                      sectionName, paramName, ex.Message);
            }

            // A missing value or any exception, including a bad token inside ToVector, discards
            // the partial result and copies the whole default list. A null default leaves output
            // empty.
            if (!ret)
            {
                output.Clear();
                if (defaulValue != null)
                {
                    for (var i = 0; i < defaulValue.Count; i++)
                    {
                        output.Add(defaulValue[i]);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// 断言获得数组中的某个值。
        /// </summary>
        public T GetParamInArray<T>(string sectionName, string paramName, int index, T defaultValue)
        {
            T ret = default(T);
            // The value is fetched as strings with no default, so a missing parameter gives val
            // false and an empty list.
            List<string> dataList = new List<string>();
            bool val = GetParameter<string>(sectionName, paramName, dataList, null);
            // An index past the last element counts as not found: with three tokens, index 3 falls
            // back to defaultValue.
            if (val && index > dataList.Count - 1)
            {
                val = false;
            }
            if (val)
            {
                if (ConverterManager<T>.Convert != null)
                {
                    // A negative index throws from the list indexer inside this try and is caught,
                    // so it also yields defaultValue.
                    try
                    {
                        ret = ConverterManager<T>.Convert(dataList[index]);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLineError("ImagePP.GetParamInArray({0}.{1}, def:{2}) failed. ex:{3}",
                                              sectionName, paramName, defaultValue, ex.Message);
                        val = false;
                    }
                }
            }


            if (!val)
            {
                Logger.WriteLineErrorIf(_debugIt, "ImagePP.GetParamInArray({0}.{1}[index:{2}], def:{3}). not found", sectionName, paramName, index, defaultValue);
                ret = defaultValue;
            }

            return ret;
        }
        #endregion
    }
}
