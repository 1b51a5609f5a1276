/*
 * Holds a software version description: a root node with id, version, URL, size, compatible
 * version and update status, a collection of components, and optional software-level pre and post
 * actions. It converts this to and from an XML form whose element and attribute names are the
 * NodeType and AttributeType enum names. The constructors set -1 or empty defaults and, when given
 * a string or stream, parse it with a forward-only XmlTextReader that builds components and
 * actions as their elements appear. ToXml writes the same layout back, and
 * objGetComponentDownlaodList picks out components whose status calls for a download.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;

namespace Zenmevio.Client.Mobile.AutoUpdater.Common
{
	
	public class VersionDescription : NodeBase
	{
		private string _strID;
		/// <summary>
		/// Numeric fields use -1 as the not-set value after construction; _dblTempMajorVersion gets
		/// no value in the constructors, so it stays 0 unless parsing sets it.
		/// </summary>
		private double _dblVersion;
		private double _dblTempMajorVersion;
		private string _strURL;
		private double _dblSize;
		private double _dblCompatibleVersion;
		private string _strDescription;
		private string _strNewFeatures;
		private string _strTag;

		private ComponentCollection _objComponents;
		/// <summary>
		/// Builds an empty description with no components or actions; _blnWithinDescription is set
		/// before the collection is built because the collection copies blnWithinDescription from
		/// this object in its constructor.
		/// </summary>
		public VersionDescription():base(NodeType.SP) 
		{
			_strID = "";
			_dblVersion = -1; 
			_strURL = "";
			_dblSize = -1;
			_dblCompatibleVersion = -1;
			_strDescription = null;
			_strNewFeatures = null;
			_strTag = null;
			_blnWithinDescription = true;
			_objComponents = new ComponentCollection(this,this,NodeType.CS);
			_objPreAction = null;
			_objPostAction = null;
		}
		/// <summary>
		/// Parses XML text: a null, empty or whitespace-only string leaves the defaults; otherwise
		/// the trimmed text is UTF-8 encoded into a MemoryStream for the shared parser.
		/// </summary>
		private VersionDescription(string p_strVersionDescriptionString):base(NodeType.SP) 
		{
			_strID = "";
			_dblVersion = -1;
			_strURL = "";
			_dblSize = -1;
			_dblCompatibleVersion = -1;
			_strDescription = null;
			_strNewFeatures = null;
			_strTag = null;
			_blnWithinDescription = true;
			_objComponents = new ComponentCollection(this,this,NodeType.CS);
			_objPreAction = null;
			_objPostAction = null;
			if(p_strVersionDescriptionString == null || p_strVersionDescriptionString.Trim().Length < 1) return;
			this._mthParseVersionDescriptionString(
					new MemoryStream(Encoding.UTF8.GetBytes(p_strVersionDescriptionString.Trim())));
		}
		/// <summary>
		/// Parses directly from the caller's stream, which the parser closes when it finishes or
		/// fails; a null stream leaves the defaults.
		/// </summary>
		public VersionDescription(Stream p_objVersionDescriptionStream):base(NodeType.SP) 
		{
			_strID = "";
			_dblVersion = -1;
			_strURL = "";
			_dblSize = -1;
			_dblCompatibleVersion = -1;
			_strDescription = null;
			_strNewFeatures = null;
			_strTag = null;
			_objComponents = new ComponentCollection(this,this,NodeType.CS);
			_objPreAction = null;
			_objPostAction = null;
			this._mthParseVersionDescriptionString(p_objVersionDescriptionStream);
		}

		public string strID
		{
			get
			{
				return _strID;
			}
			set
			{
				_strID = value.Trim();
			}
		}

		public double dblVersion
		{
			get
			{
				return _dblVersion;
			}
			set
			{
				_dblVersion = value;
				
			}
		}
		public double dblTempMajorVersion
		{
			get
			{
				return _dblTempMajorVersion;
			}
			set
			{
				_dblTempMajorVersion = value;
				
			}
		}
		public string strURL
		{
			get
			{
				return _strURL;
			}
			set
			{
				_strURL = value.Trim();
			}
		}
		/// <summary>
		/// Rejects negative sizes here, but the parser writes _dblSize directly and so skips this
		/// check.
		/// </summary>
		public double dblSize
		{
			get
			{
				return _dblSize;
			}
			set
			{
				if(value < 0) throw new Exception("Invalid software size");
				_dblSize = value;
				
			}
		}

		public double dblCompatibleVersion
		{
			get
			{
				return _dblCompatibleVersion;
			}
			set
			{
				_dblCompatibleVersion = value;
			}
		}

		/// <summary>
		/// Null is kept as null so ToXml can omit the attribute; other values are trimmed.
		/// </summary>
		public string strDescription
		{
			get
			{
				return _strDescription;
			}
			set
			{
				_strDescription = (value == null ? value : value.Trim());
			}
		}

		public string strNewFeature
		{
			get
			{
				return _strNewFeatures;
			}
			set
			{
				_strNewFeatures = (value == null ? value : value.Trim());
			}
		}

		public string strTag
		{
			get
			{
				return _strTag;
			}
			set
			{
				_strTag = (value == null ? value : value.Trim());
			}
		}

		public ComponentCollection objComponents
		{
			get
			{
				return _objComponents;
			}
		}

		/// <summary>
		/// Reads the stream node by node and fills this object. The element name alone decides
		/// which fields are set, so nesting is not checked beyond what element order implies. Any
		/// parse failure propagates to the caller, and the reader and stream are closed either way.
		/// </summary>
		private void _mthParseVersionDescriptionString(Stream objMemoryStream)
		{
			if(objMemoryStream == null) return;
			// objComponent and objAction carry the most recently opened component and action
			// across iterations, so action and parameter elements attach to whatever came last
			// before them.
			Component objComponent = null;
			Action objAction = null;
			// Holds the name of the last element start seen; text nodes use it to tell whether
			// they are action parameter values.
			string strNodeName = "";
			XmlTextReader objReader = new XmlTextReader(objMemoryStream);

			try
			{
				// A null resolver keeps the reader from fetching external DTDs or entities.
				objReader.XmlResolver = null;
				// Dropping whitespace nodes means only real text reaches the Text case.
				objReader.WhitespaceHandling = WhitespaceHandling.None;
				// Positions on the root element so the do-while handles it before the first Read.
				objReader.MoveToContent();
				do
				{
					switch(objReader.NodeType)
					{
						case XmlNodeType.Element:
							strNodeName = objReader.Name.Trim();
							if(strNodeName == NodeType.SP.ToString())
							{
								// The id, version, URL, size, compatible version and status
								// attributes are required: a missing one makes GetAttribute return
								// null, and Trim or Parse then throws, aborting the parse.
								_strID = objReader.GetAttribute(AttributeType.S_I.ToString()).Trim();
								// Numbers are parsed with the current culture, the same culture
								// ToString uses when ToXml writes them.
								_dblVersion = Double.Parse(objReader.GetAttribute(AttributeType.S_V.ToString()).Trim());
								// The temporary major version is optional: a missing or unreadable
								// value becomes -1.
								try
								{
									_dblTempMajorVersion = Double.Parse(objReader.GetAttribute(AttributeType.S_T_M_V.ToString()).Trim());
								}
								catch
								{
									_dblTempMajorVersion = -1;
								}
								_strURL = objReader.GetAttribute(AttributeType.S_U.ToString()).Trim();
								_dblSize = Double.Parse(objReader.GetAttribute(AttributeType.S_S.ToString()));
								_dblCompatibleVersion = Double.Parse(objReader.GetAttribute(AttributeType.S_CV.ToString()).Trim());
								// Status is stored as the integer value of UpdateStatus, e.g. 2
								// maps to ForeceUpdateNeeded; the cast does not check the range.
								_enmUpdateStatus = (UpdateStatus)Int32.Parse(objReader.GetAttribute(AttributeType.S_A.ToString()));
								// Description, new features and tag are optional; they stay null
								// when absent and are kept untrimmed otherwise.
								_strDescription = objReader.GetAttribute(AttributeType.S_D.ToString());
								_strNewFeatures = objReader.GetAttribute(AttributeType.S_N.ToString());
								_strTag = objReader.GetAttribute(AttributeType.S_T.ToString());
							}
							else if(strNodeName == NodeType.C.ToString())
							{
								// The C_I index attribute is not read; Add assigns indexes in
								// document order.
								objComponent = new Component(NodeType.C);
								objComponent.strName = objReader.GetAttribute(AttributeType.C_N.ToString()).Trim();
								objComponent.dblVersion = Double.Parse(objReader.GetAttribute(AttributeType.C_V.ToString()).Trim());
								objComponent.strRelativePath = objReader.GetAttribute(AttributeType.C_P.ToString()).Trim();
								objComponent.strURL = objReader.GetAttribute(AttributeType.C_U.ToString()).Trim();
								objComponent.dblSize = Double.Parse(objReader.GetAttribute(AttributeType.C_S.ToString()).Trim());
								objComponent.enmUpdateStatus = (UpdateStatus)Int32.Parse(objReader.GetAttribute(AttributeType.C_A.ToString()));
								objComponent.strDescription = objReader.GetAttribute(AttributeType.C_D.ToString());
								objComponent.strTag = objReader.GetAttribute(AttributeType.C_T.ToString());
								_objComponents.Add(objComponent);
							}
							else if(strNodeName == NodeType.C_P_A.ToString())
							{
								// Attaches to the component parsed most recently, so a C_P_A
								// element must follow its C element.
								objAction = new Action(this,objComponent,NodeType.C_P_A);
								objComponent.objPreAction = objAction;
								objAction.strAssembly = objReader.GetAttribute(AttributeType.C_P_A_A.ToString()).Trim();
								objAction.strType = objReader.GetAttribute(AttributeType.C_P_A_T.ToString()).Trim();
								objAction.strMethod = objReader.GetAttribute(AttributeType.C_P_A_M.ToString()).Trim();
							}
							else if(strNodeName == NodeType.C_T_A.ToString())
							{
								objAction = new Action(this,objComponent,NodeType.C_T_A);
								objComponent.objPostAction = objAction;
								objAction.strAssembly = objReader.GetAttribute(AttributeType.C_T_A_A.ToString()).Trim();
								objAction.strType = objReader.GetAttribute(AttributeType.C_T_A_T.ToString()).Trim();
								objAction.strMethod = objReader.GetAttribute(AttributeType.C_T_A_M.ToString()).Trim();
							}
							else if(strNodeName == NodeType.S_P_A.ToString())
							{
								// Software-level actions use this object as both head and parent;
								// a later S_P_A element replaces an earlier one.
								objAction = new Action(this,this,NodeType.S_P_A);
								_objPreAction = objAction;
								objAction.strAssembly = objReader.GetAttribute(AttributeType.S_P_A_A.ToString()).Trim();
								objAction.strType = objReader.GetAttribute(AttributeType.S_P_A_T.ToString()).Trim();
								objAction.strMethod = objReader.GetAttribute(AttributeType.S_P_A_M.ToString()).Trim();
							}
							else if(strNodeName == NodeType.S_T_A.ToString())
							{
								objAction = new Action(this,this,NodeType.S_T_A);
								_objPostAction = objAction;
								objAction.strAssembly = objReader.GetAttribute(AttributeType.S_T_A_A.ToString()).Trim();
								objAction.strType = objReader.GetAttribute(AttributeType.S_T_A_T.ToString()).Trim();
								objAction.strMethod = objReader.GetAttribute(AttributeType.S_T_A_M.ToString()).Trim();
							}
							break;
						// Text inside a parameter element is trimmed and appended to the action
						// opened most recently; text under any other element is ignored. Example:
						// <C_P_A_P> a </C_P_A_P> after a C_P_A adds "a" to that action's parameter
						// list.
						case XmlNodeType.Text:
							if(strNodeName == NodeType.C_P_A_P.ToString() || strNodeName == NodeType.C_T_A_P.ToString() 
								|| strNodeName == NodeType.S_P_A_P.ToString() || strNodeName == NodeType.S_T_A_P.ToString())
								if(objAction != null) objAction.arlActionParam.Add(objReader.Value.Trim());
							break;
					}
				}
				while(objReader.Read());
			}
			catch(Exception)
			{
				throw;
			}
			finally
			{
				// The caller's stream is closed here too, so it cannot be reused after
				// construction.
				if(objReader != null) objReader.Close();
				if(objMemoryStream != null) objMemoryStream.Close();			
			}
		}

		/// <summary>
		/// Writes this description as indented UTF-8 XML to the stream and returns true; any
		/// exception while writing yields false. A null stream returns false at once; otherwise the
		/// stream is closed on return, whether or not writing succeeded.
		/// </summary>
		public bool ToXml(Stream p_objStream)
		{
			bool blnResult = false;
			if(p_objStream == null) return blnResult;
			XmlTextWriter objXmlWriter = new XmlTextWriter(p_objStream,Encoding.UTF8);			
			try
			{
				objXmlWriter.Formatting = Formatting.Indented;
				objXmlWriter.WriteStartDocument();
				
				// Layout: an SP root with its attributes, then a CS element holding one C element
				// per component in index order, each with optional C_P_A and C_T_A children, then
				// optional S_P_A and S_T_A after CS; this is the shape the parser reads back.
				objXmlWriter.WriteStartElement(NodeType.SP.ToString());
				objXmlWriter.WriteAttributeString(AttributeType.S_I.ToString(),_strID);
				objXmlWriter.WriteAttributeString(AttributeType.S_V.ToString(),_dblVersion.ToString());
				objXmlWriter.WriteAttributeString(AttributeType.S_T_M_V.ToString(),_dblTempMajorVersion.ToString());
				objXmlWriter.WriteAttributeString(AttributeType.S_U.ToString(),_strURL);
				objXmlWriter.WriteAttributeString(AttributeType.S_S.ToString(),_dblSize.ToString());
				objXmlWriter.WriteAttributeString(AttributeType.S_CV.ToString(),_dblCompatibleVersion.ToString());
				objXmlWriter.WriteAttributeString(AttributeType.S_A.ToString(),((int)_enmUpdateStatus).ToString());
				// Optional attributes are left out when null, so parsing the output restores them
				// as null.
				if(_strDescription != null) objXmlWriter.WriteAttributeString(AttributeType.S_D.ToString(),_strDescription);
				if(_strNewFeatures != null) objXmlWriter.WriteAttributeString(AttributeType.S_N.ToString(),_strNewFeatures);
				if(_strTag != null) objXmlWriter.WriteAttributeString(AttributeType.S_T.ToString(),_strTag);

				objXmlWriter.WriteStartElement(NodeType.CS.ToString());
				for(int i = 0 ; i < this._objComponents.intCount ; i += 1)
				{
					objXmlWriter.WriteStartElement(NodeType.C.ToString());
					// C_I is written for each component but ignored by the parser.
					objXmlWriter.WriteAttributeString(AttributeType.C_I.ToString(),_objComponents[i].intIndex.ToString());
					objXmlWriter.WriteAttributeString(AttributeType.C_N.ToString(),_objComponents[i].strName);
					objXmlWriter.WriteAttributeString(AttributeType.C_V.ToString(),_objComponents[i].dblVersion.ToString());
					objXmlWriter.WriteAttributeString(AttributeType.C_P.ToString(),_objComponents[i].strRelativePath);
					objXmlWriter.WriteAttributeString(AttributeType.C_U.ToString(),_objComponents[i].strURL);
					objXmlWriter.WriteAttributeString(AttributeType.C_S.ToString(),_objComponents[i].dblSize.ToString());
					objXmlWriter.WriteAttributeString(AttributeType.C_A.ToString(),((int)_objComponents[i].enmUpdateStatus).ToString());
					if(_objComponents[i].strDescription != null) objXmlWriter.WriteAttributeString(AttributeType.C_D.ToString(),_objComponents[i].strDescription);
					if(_objComponents[i].strTag != null) objXmlWriter.WriteAttributeString(AttributeType.C_T.ToString(),_objComponents[i].strTag);
					if(_objComponents[i].objPreAction != null)
					{
						objXmlWriter.WriteStartElement(NodeType.C_P_A.ToString());
						objXmlWriter.WriteAttributeString(AttributeType.C_P_A_A.ToString(),_objComponents[i].objPreAction.strAssembly);
						objXmlWriter.WriteAttributeString(AttributeType.C_P_A_T.ToString(),_objComponents[i].objPreAction.strType);
						objXmlWriter.WriteAttributeString(AttributeType.C_P_A_M.ToString(),_objComponents[i].objPreAction.strMethod);
						// Each parameter becomes its own C_P_A_P text element, in list order.
						for(int j = 0 ; j < _objComponents[i].objPreAction.arlActionParam.Count ; j += 1) objXmlWriter.WriteElementString(NodeType.C_P_A_P.ToString(),_objComponents[i].objPreAction.arlActionParam[j] as string);
						objXmlWriter.WriteEndElement();
					}							
					if(_objComponents[i].objPostAction != null)
					{																			
						objXmlWriter.WriteStartElement(NodeType.C_T_A.ToString());
						objXmlWriter.WriteAttributeString(AttributeType.C_T_A_A.ToString(),_objComponents[i].objPostAction.strAssembly);
						objXmlWriter.WriteAttributeString(AttributeType.C_T_A_T.ToString(),_objComponents[i].objPostAction.strType);
						objXmlWriter.WriteAttributeString(AttributeType.C_T_A_M.ToString(),_objComponents[i].objPostAction.strMethod);
						for(int k = 0 ; k < _objComponents[i].objPostAction.arlActionParam.Count ; k += 1) objXmlWriter.WriteElementString(NodeType.C_T_A_P.ToString(),_objComponents[i].objPostAction.arlActionParam[k] as string);
						objXmlWriter.WriteEndElement();

					}
					objXmlWriter.WriteEndElement();

				}
				// Closes CS; the software-level actions are siblings of CS inside SP.
				objXmlWriter.WriteEndElement();

				if(_objPreAction != null)
				{
					objXmlWriter.WriteStartElement(NodeType.S_P_A.ToString());
					objXmlWriter.WriteAttributeString(AttributeType.S_P_A_A.ToString(),_objPreAction.strAssembly);
					objXmlWriter.WriteAttributeString(AttributeType.S_P_A_T.ToString(),_objPreAction.strType);
					objXmlWriter.WriteAttributeString(AttributeType.S_P_A_M.ToString(),_objPreAction.strMethod);
					for(int i = 0 ; i < _objPreAction.arlActionParam.Count ; i += 1) objXmlWriter.WriteElementString(NodeType.S_P_A_P.ToString(),_objPreAction.arlActionParam[i] as string);
					objXmlWriter.WriteEndElement();
				}		
																	
				if(_objPostAction != null)
				{
					objXmlWriter.WriteStartElement(NodeType.S_T_A.ToString());
					objXmlWriter.WriteAttributeString(AttributeType.S_T_A_A.ToString(),_objPostAction.strAssembly);
					objXmlWriter.WriteAttributeString(AttributeType.S_T_A_T.ToString(),_objPostAction.strType);
					objXmlWriter.WriteAttributeString(AttributeType.S_T_A_M.ToString(),_objPostAction.strMethod);
					for(int i = 0 ; i < _objPostAction.arlActionParam.Count ; i += 1) objXmlWriter.WriteElementString(NodeType.S_T_A_P.ToString(),_objPostAction.arlActionParam[i] as string);
					objXmlWriter.WriteEndElement();
				}
				
				objXmlWriter.WriteEndElement();
				objXmlWriter.WriteEndDocument();				
				blnResult = true;				
			}
			catch(Exception ex)
			{
				ex = null;
				blnResult = false;
			}
			finally
			{
				if(objXmlWriter != null) objXmlWriter.Close();
				if(p_objStream != null) p_objStream.Close();	
			}


			return blnResult;
		}

		/// <summary>
		/// Returns, in index order, the components whose status is ForeceUpdateNeeded,
		/// SuggestedUpdateNeeded, Loading or LoadFailed, or an empty array when none match.
		/// Example: statuses Normal, Loading and Updated give a one-element array holding the
		/// component at index 1.
		/// </summary>
		public Component[] objGetComponentDownlaodList()
		{
			ArrayList lstComponentToBeDownloaded = new ArrayList();
			for(int i = 0 ; objComponents != null && i < objComponents.intCount ; i += 1)
			{
				if(objComponents[i].enmUpdateStatus == UpdateStatus.ForeceUpdateNeeded
						|| objComponents[i].enmUpdateStatus == UpdateStatus.SuggestedUpdateNeeded
						|| objComponents[i].enmUpdateStatus == UpdateStatus.Loading || objComponents[i].enmUpdateStatus == UpdateStatus.LoadFailed)
					lstComponentToBeDownloaded.Add(objComponents[i]);
			}
			// ToArray with the element type yields a typed Component array rather than object[].
			return (Component[])(lstComponentToBeDownloaded.ToArray(typeof(Component)));
		}
	}
}
