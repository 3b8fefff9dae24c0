/*
 * Base for a named section that a parser fills through AddParam.
 */
using Alsaren.Infrastructure;
using Alsaren.Models.Base.Utilities;

namespace Alsaren.Models.Base.ParamMetas
{
    internal abstract class ParamSection
    {
        public string Name { get; protected set; }
        public abstract bool AddParam(string name, string valueToBeParsed);
    }
}
