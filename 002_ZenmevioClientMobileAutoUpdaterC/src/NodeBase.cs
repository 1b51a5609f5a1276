/*
 * Base for every node of a version description tree: the head VersionDescription, a parent node, a
 * node type, an index, an update status and optional pre- and post-actions. Assigning an action
 * through a property attaches it to this node and copies its head and within-description flag.
 * Close detaches the node from its tree again.
 */
namespace Zenmevio.Client.Mobile.AutoUpdater.Common
{
    using System;

    public abstract class NodeBase
    {
        #region Public Constructors

        /// <summary>
        /// Creates a detached node with no head or parent, not marked as within a description, with
        /// index -1 and status Normal.
        /// </summary>
        public NodeBase(NodeType p_enmNodeType)
        {
            _objPreAction = null;
            _objPostAction = null;
            _objHeadNode = null;
            _objParentNode = null;
            _blnWithinDescription = false;
            _enmNodeType = p_enmNodeType;
            _intIndex = -1;
            _enmUpdateStatus = UpdateStatus.Normal;
        }

        /// <summary>
        /// p_objParentNode must not be null, because its blnWithinDescription is read to inherit
        /// the flag.
        /// </summary>
        public NodeBase(VersionDescription p_objHeadNode, NodeBase p_objParentNode, NodeType p_enmNodeType)
        {
            _objPreAction = null;
            _objPostAction = null;
            _objHeadNode = p_objHeadNode;
            _objParentNode = p_objParentNode;
            _blnWithinDescription = p_objParentNode.blnWithinDescription;
            _enmNodeType = p_enmNodeType;
            _intIndex = -1;
            _enmUpdateStatus = UpdateStatus.Normal;
        }

        #endregion

        #region Public Properties

        public VersionDescription objHeadNode
        {
            get { return _objHeadNode; }
            set { _objHeadNode = value; }
        }

        public Action objPreAction
        {
            get { return _objPreAction; }
            // Re-parents the incoming action to this node, copies the head and within-description
            // flag, and resets its status to Normal. This keeps the action consistent with
            // wherever it is attached. Null simply clears the action.
            set
            {
                if (value != null)
                {
                    value.objHeadNode = _objHeadNode;
                    value.objParentNode = this;
                    value.blnWithinDescription = blnWithinDescription;
                    value.enmUpdateStatus = UpdateStatus.Normal;
                }
                _objPreAction = value;
            }
        }

        public Action objPostAction
        {
            get { return _objPostAction; }
            set
            {
                if (value != null)
                {
                    value.objHeadNode = _objHeadNode;
                    value.objParentNode = this;
                    value.blnWithinDescription = blnWithinDescription;
                    value.enmUpdateStatus = UpdateStatus.Normal;
                }
                _objPostAction = value;
            }
        }

        public NodeBase objParentNode
        {
            get { return _objParentNode; }
            set { _objParentNode = value; }
        }

        public bool blnWithinDescription
        {
            get { return _blnWithinDescription; }
            set { _blnWithinDescription = value; }
        }

        public NodeType enmNodeType { get { return _enmNodeType; } }

        public UpdateStatus enmUpdateStatus
        {
            get { return _enmUpdateStatus; }
            set { _enmUpdateStatus = value; }
        }

        public int intIndex
        {
            get { return _intIndex; }
            set { _intIndex = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clears the tree links, flag and index, but keeps the node type, the status and both
        /// actions.
        /// </summary>
        public void Close()
        {
            _objHeadNode = null;
            _objParentNode = null;
            _blnWithinDescription = false;
            _intIndex = -1;
        }

        #endregion

        #region Protected Members

        protected VersionDescription _objHeadNode;
        protected NodeBase _objParentNode;
        protected bool _blnWithinDescription;
        protected NodeType _enmNodeType;
        /// <summary>
        /// -1 means the node holds no position in a collection.
        /// </summary>
        protected int _intIndex;
        protected UpdateStatus _enmUpdateStatus;
        protected Action _objPreAction;
        protected Action _objPostAction;

        #endregion
    }

}
