/*
 * Holds one pre- or post-action attached to a node of a version description: an assembly, type and
 * method name plus an ordered list of parameters, each name trimmed when set. Running the action
 * is handed to ActionHandler, and two actions can be compared field by field without regard to
 * case.
 */
namespace Zenmevio.Client.Mobile.AutoUpdater.Common
{
    using System;
    using System.Collections;

    public class Action : NodeBase
    {
        public Action(VersionDescription p_objHeadNode, NodeBase p_objParentNode, NodeType p_enmNodeType) :
            base(p_objHeadNode, p_objParentNode, p_enmNodeType) 
        {
            _strAssembly = "";
            _strType = "";
            _strMethod = "";
            _arlActionParam = new ArrayList();
        }

        public string strAssembly
        {
            get { return _strAssembly; }
            set { _strAssembly = value.Trim(); }
        }

        public string strType
        {
            get { return _strType; }
            set { _strType = value.Trim(); }
        }

        public string strMethod
        {
            get { return _strMethod; }
            set { _strMethod = value.Trim(); }
        }

        public ArrayList arlActionParam { get { return _arlActionParam; } }

        /// <summary>
        /// Returns true only when the node types match, the assembly, type and method names agree
        /// ignoring case, and both parameter lists have the same length with each pair equal after
        /// trimming and upper-casing. A null argument gives false, and every parameter must be a
        /// string or the cast throws.
        /// </summary>
        private bool Equals(Action p_objAction)
        {
            bool blnReturn = false;
            if (p_objAction == null) return blnReturn;
            if (_enmNodeType != p_objAction.enmNodeType) return blnReturn;
            if (_strAssembly.ToUpper() != p_objAction.strAssembly.ToUpper()) return blnReturn;
            if (_strType.ToUpper() != p_objAction.strType.ToUpper()) return blnReturn;
            if (_strMethod.ToUpper() != p_objAction.strMethod.ToUpper()) return blnReturn;
            if (_arlActionParam.Count != p_objAction.arlActionParam.Count) return blnReturn;
            for (int intIndex = 0; intIndex < _arlActionParam.Count; intIndex++)
                if (((string)_arlActionParam[intIndex]).Trim().ToUpper() != ((string)p_objAction.arlActionParam[intIndex]).Trim().ToUpper())
                    return blnReturn;
            blnReturn = true;
            return blnReturn;
        }

        /// <summary>
        /// Hands the whole run to ActionHandler and passes its success flag back to the update and
        /// rollback handlers that call it.
        /// </summary>
        public bool blnTakeAction() { return ActionHandler.blnTakeAction(this); }

        private string _strAssembly;
        private string _strType;
        private string _strMethod;
        private ArrayList _arlActionParam;
    }
}
