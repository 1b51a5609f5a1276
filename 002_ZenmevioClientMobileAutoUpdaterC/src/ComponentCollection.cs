/*
 * Keeps an ordered set of Component nodes that can also be looked up by name, holding each
 * component in two Hashtables: one keyed by a dense zero-based position and one keyed by its
 * trimmed, upper-cased name. Add stamps each component with its position and with the collection's
 * head and parent nodes. Both Remove overloads shift later entries down so positions stay
 * 0..Count-1, drop the name entry, and then close the removed component.
 */
using System;
using System.Collections;

namespace Zenmevio.Client.Mobile.AutoUpdater.Common
{
	public class ComponentCollection : NodeBase
	{
		/// <summary>
		/// Keys are 0..Count-1 with no gaps, and each stored component's intIndex equals its key;
		/// Add and the shifting loops in Remove keep both true.
		/// </summary>
		private Hashtable _hstContainerWithIndexAsKey;
		/// <summary>
		/// Keyed by trimmed upper-case name, so lookups ignore case and surrounding spaces; a later
		/// Add with the same name replaces this entry, while both components stay in the index
		/// table.
		/// </summary>
		private Hashtable _hstContainerWithNameAsKey;

		
		public ComponentCollection(VersionDescription p_objHeadNode,NodeBase p_objParentNode,NodeType p_enmNodeType) : base(p_objHeadNode,p_objParentNode,p_enmNodeType) 
		{	
			_blnWithinDescription = p_objParentNode.blnWithinDescription;
			_hstContainerWithIndexAsKey = new Hashtable();
			_hstContainerWithNameAsKey = new Hashtable();
		}

		public int intCount
		{
			get
			{
				return _hstContainerWithIndexAsKey.Count;
			}
		}

		public Component this[int p_intIndex]
		{
			get
			{
				Component objComponent = null;
				try
				{
					objComponent = _hstContainerWithIndexAsKey[p_intIndex] as Component;
				}
				catch
				{
					objComponent = null;
				}
				return objComponent;
			}
		}

		public Component this[string p_strName]
		{
			get
			{
				Component objComponent = null;
				try
				{
					// A null name throws on Trim and is caught, giving null, just as an unknown
					// name does.
					objComponent = _hstContainerWithNameAsKey[p_strName.Trim().ToUpper()] as Component;
				}
				catch
				{
					objComponent = null;
				}
				return objComponent;
			}
		}

		public void Add(Component p_objNewComponent)
		{
			if(p_objNewComponent == null) throw new Exception("Null p_objNewComponent cannot be added");
			
			p_objNewComponent.intIndex = _hstContainerWithIndexAsKey.Count;
			p_objNewComponent.objHeadNode = _objHeadNode;
			p_objNewComponent.objParentNode = _objParentNode;
			p_objNewComponent.blnWithinDescription = _objParentNode.blnWithinDescription;
			_hstContainerWithIndexAsKey.Add(_hstContainerWithIndexAsKey.Count,p_objNewComponent);
			_hstContainerWithNameAsKey[p_objNewComponent.strName.Trim().ToUpper()] = p_objNewComponent;
		}

		public void Remove(Component p_objTargetComponent)
		{
			if(p_objTargetComponent == null) throw new Exception("Null p_objNewNode cannot be deleted");
			if(!_hstContainerWithIndexAsKey.ContainsValue(p_objTargetComponent)) throw new Exception("p_objTargetNode is not within collection");

			// Example: with components at 0, 1 and 2, removing index 0 copies 1 to 0 and 2 to 1,
			// renumbers them, and then drops key 2.
			for(int i = p_objTargetComponent.intIndex ; i < _hstContainerWithIndexAsKey.Count - 1 ; i+= 1)
			{
				_hstContainerWithIndexAsKey[i] = _hstContainerWithIndexAsKey[i + 1];
				((NodeBase)(_hstContainerWithIndexAsKey[i])).intIndex = i;
			}
			_hstContainerWithIndexAsKey.Remove(_hstContainerWithIndexAsKey.Count -1);
			try
			{
				_hstContainerWithNameAsKey.Remove(p_objTargetComponent.strName.Trim().ToUpper());
			}
			catch
			{

			}
			p_objTargetComponent.Close();
		}

		public void Remove(int p_intIndex)
		{
			if(!_hstContainerWithIndexAsKey.ContainsKey(p_intIndex)) throw new Exception("p_intIndex is not within collection");
			Component objTargetComponent = _hstContainerWithIndexAsKey[p_intIndex] as Component;
			for(int i = p_intIndex ; i < _hstContainerWithIndexAsKey.Count - 1 ; i+= 1)
			{
				_hstContainerWithIndexAsKey[i] = _hstContainerWithIndexAsKey[i + 1];
				((NodeBase)(_hstContainerWithIndexAsKey[i])).intIndex = i;
			}
			_hstContainerWithIndexAsKey.Remove(_hstContainerWithIndexAsKey.Count -1);
			try
			{
				_hstContainerWithNameAsKey.Remove(objTargetComponent.strName.Trim().ToUpper());
			}
			catch
			{

			}
			objTargetComponent.Close();
		}
	}
}
