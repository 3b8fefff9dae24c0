/*
 * Section that keeps its parameters as ordered name/value string pairs. AddParam replaces an
 * earlier pair with the same name, so the last value read wins and moves to the end of the list.
 */
using System;
using System.Collections.Generic;
using Alsaren.Infrastructure;
using Alsaren.Models.Base.Utilities;

namespace Alsaren.Models.Base.ParamMetas
{
    internal class ParamDefaultValueSection : ParamSection
    {
        public List<KeyValuePair<string, string>> Parameters { get { return _parameters; } }
        private List<KeyValuePair<string, string>> _parameters = new List<KeyValuePair<string, string>>();

        public ParamDefaultValueSection(string name)
        {
            Name = name;
        }

        public override bool AddParam(string name, string valueToBeParsed)
        {
            try
            {
                // Removal happens before the value is processed, so an exception afterwards loses
                // the earlier value as well.
                var index = _parameters.FindIndex(pair => pair.Key == name);
                if (index >= 0)
                {
                    _parameters.RemoveAt(index);
                }
                string value = TokenHelper.DeleteComment(valueToBeParsed).Trim(' ');
                _parameters.Add(new KeyValuePair<string, string>(name, value));

            }
            catch (Exception)
            {
                Logger.WriteLineError("Unknown format for '{0}'", valueToBeParsed);
            }
            // Returns false on every path, including success.
            return false;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
