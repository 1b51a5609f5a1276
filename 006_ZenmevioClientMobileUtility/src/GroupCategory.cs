/*
 * Holds category data: a version string and a dictionary that GroupCategoryUtility reads as parent
 * Category keys mapped to ArrayLists of child Category objects. Each Category carries an id, a
 * name and a parent reference.
 */
using System;
using System.Collections.Specialized;

namespace Zenmevio.Client.Mobile.Utility
{
	public class GroupCategory
	{
		private string _version = string.Empty;
		private HybridDictionary _categorys = new HybridDictionary();

		public string Version
		{
			get
			{
				return _version;
			}
			set
			{
				_version = value;
			}
		}

		public HybridDictionary Categorys
		{
			get
			{
				return _categorys;
			}
		}


		public class Category
		{
			private string _id;
			private string _name;
			private Category _parent;

			public string Id
			{
				get
				{
					return _id;
				}
				set
				{
					_id = value;
				}
			}
			public string Name
			{
				get
				{
					return _name;
				}
				set
				{
					_name = value;
				}
			}

			public Category Parent
			{
				get
				{
					return _parent;
				}
				set
				{
					_parent = value;
				}
			}
		}

	}
}
