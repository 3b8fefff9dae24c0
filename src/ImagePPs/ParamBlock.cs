/*
 * Node of the parameter tree. m_valueMap holds name-to-value pairs, and the block map holds named
 * child sections, each a list of further ParamBlocks. One constructor makes a block with one empty
 * child section, the other a block with one value. Both maps are handed out directly, not copied.
 */
using System.Collections.Generic;

namespace Alsaren.ImagePPs
{
    public class ParamBlock
    {
        #region Members

        private Dictionary<string, List<ParamBlock>> m_pBlockMap = new Dictionary<string, List<ParamBlock>>();


        internal Dictionary<string, string> m_valueMap = new Dictionary<string, string>();

        #endregion

        #region Constructors

        public ParamBlock(string paramBlock)
        {
            m_pBlockMap[paramBlock] = new List<ParamBlock>();
        }

        public ParamBlock(string paramName, string paramVal)
        {
            m_valueMap[paramName] = paramVal;
        }

        #endregion

        #region Interface
        public Dictionary<string, List<ParamBlock>> GetBlockMapPoint()
        {
            return m_pBlockMap;
        }
        #endregion

        #region Internals
        private void AddToValueMap(string paramName, string paramVal)
        {
            m_valueMap[paramName] = paramVal;
        }

        #endregion
    }
}
