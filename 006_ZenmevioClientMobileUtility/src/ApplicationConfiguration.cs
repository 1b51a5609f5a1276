/*
 * Saves and loads the application settings held in ToolsUtility._AppConfig as a small XML file,
 * ApplicationConfig.xml, under ToolsUtility.ApplicationPath2. WriteConfig writes a single
 * Application element with Environment, MobileNo and an inverted NET flag. ReadConfig builds a
 * fresh settings object, then applies each recognised attribute of every Application element it
 * finds. Reading overrides a field only when its attribute carries a specific value, so any other
 * value leaves whatever ApplicationConfig's constructor set.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;

namespace Zenmevio.Client.Mobile.Utility
{
	public class ApplicationConfiguration
	{
		public ApplicationConfiguration()
		{}

		//write the config file
		public void WriteConfig()
		{
			//generate a config file named ApplicationConfig.xml
			string strPath = Path.Combine(ToolsUtility.ApplicationPath2,"ApplicationConfig.xml");

			// FileMode.Create truncates an existing file, so each call replaces the whole file
			// instead of merging with it.
			FileStream configFileStream = new FileStream(strPath,FileMode.Create);

			XmlTextWriter tw = new XmlTextWriter(configFileStream,System.Text.Encoding.GetEncoding("UTF-8"));
			tw.WriteStartElement("Config");
			tw.WriteStartElement("Application");
			if(ToolsUtility._AppConfig.Environment)
				tw.WriteAttributeString("Environment","release");
			else
				tw.WriteAttributeString("Environment","debug");
			tw.WriteAttributeString("MobileNo",ToolsUtility._AppConfig.MobileNo);
			// PCDebug stores the inverse of NET, and ReadConfig undoes this by setting NET false
			// when PCDebug reads "true".
			tw.WriteAttributeString("PCDebug",(!ToolsUtility._AppConfig.NET).ToString());
			tw.WriteEndElement();
			tw.WriteEndElement();
			tw.Flush();
			tw.Close();
			configFileStream.Close();

			tw = null;
			configFileStream = null;
		}

		//read the config file
		public void ReadConfig()
		{
			// A new object replaces any earlier settings, so values assigned before this call are
			// lost.
			ToolsUtility._AppConfig = new ApplicationConfig();

			//Check the debug mode of current application
			if(File.Exists(ToolsUtility.engineer_mode_FolderPath))
				ToolsUtility._AppConfig.IsEngineerMode = true;

			//Test for the config file whether exist
			string strPath = Path.Combine(ToolsUtility.ApplicationPath2,"ApplicationConfig.xml");
			if(File.Exists(strPath))
			{
				ToolsUtility._AppConfig.Mode = false;

				FileStream configFileStream = null;
				XmlTextReader tr = null;
				try
				{
					configFileStream = new FileStream(strPath,FileMode.Open);
					tr = new XmlTextReader(configFileStream);
					tr.WhitespaceHandling = WhitespaceHandling.None;
					tr.MoveToContent();

					//read the content of the config file
					while(tr.Read())
					{
						if(tr.NodeType == XmlNodeType.Element && tr.Name == "Application")
						{
							ToolsUtility._AppConfig.MobileNo = tr.GetAttribute("MobileNo");

							string env_tmp = tr.GetAttribute("Environment");
							if(env_tmp != null)
								if(env_tmp.ToLower() == "debug")
									ToolsUtility._AppConfig.Environment = false;

							string native_tmp = tr.GetAttribute("PCDebug");
							if(native_tmp != null)
								if(native_tmp.ToLower() == "true")
									ToolsUtility._AppConfig.NET = false;

							string pwd_tmp = tr.GetAttribute("Password");
							if( pwd_tmp != null)
								ToolsUtility._AppConfig.Password = pwd_tmp;

							string loggprs = tr.GetAttribute("LogGprs");
							if(loggprs != null && loggprs.Trim().ToLower() == "true")
								ToolsUtility._AppConfig.LogGprs = true;

							string sa = tr.GetAttribute("SmartphoneAdapter");
							if(sa != null && sa.Trim().Length > 0)
								ToolsUtility._AppConfig.SmartphoneAdapter = sa.Trim();		
							continue;
						}
					}
				}
				catch
				{
					// Any read or parse failure resets these three fields, but attributes already
					// applied before the failure stay set.
					ToolsUtility._AppConfig.Environment = true;
					ToolsUtility._AppConfig.NET = true;
					ToolsUtility._AppConfig.MobileNo = "";
				}
				finally
				{
					if(tr != null)
					{
						tr.Close();
						tr = null;
					}
					if(configFileStream != null)
					{
						configFileStream.Close();
						configFileStream = null;
					}					
				}
			}
		}		
	}
}
