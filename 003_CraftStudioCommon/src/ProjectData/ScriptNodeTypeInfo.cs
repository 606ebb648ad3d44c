/*
 * Describes a script node type: whether it can stand as a statement, whether it can be used as a
 * piece, and which hole types it exposes. All three values are set once in the constructor, and
 * the setters are private.
 */
using System.Collections.Generic;

namespace CraftStudioCommon.ProjectData
{
    public class ScriptNodeTypeInfo
    {
        private bool m_bCanBeUsedAsStatement;
        private bool m_bCanBeUsedAsPiece;

        private List<ScriptNodeHoleType> m_lHoleTypes;

        public ScriptNodeTypeInfo(
            bool _bCanBeUsedAsStatement,
            bool _bCanBeUsedAsPiece,
            List<ScriptNodeHoleType> _lHoleTypes)
        {
            CanBeUsedAsStatement = _bCanBeUsedAsStatement;
            CanBeUsedAsPiece = _bCanBeUsedAsPiece;
            // The list is kept by reference, so later changes the caller makes to it show through
            // HoleTypes.
            HoleTypes = _lHoleTypes;
        }

        public bool CanBeUsedAsStatement
        {
            get { return m_bCanBeUsedAsStatement; }
            private set { m_bCanBeUsedAsStatement = value; }
        }

        public bool CanBeUsedAsPiece
        {
            get { return m_bCanBeUsedAsPiece; }
            private set { m_bCanBeUsedAsPiece = value; }
        }

        public List<ScriptNodeHoleType> HoleTypes
        {
            get { return m_lHoleTypes; }
            private set { m_lHoleTypes = value; }
        }
    }
}
