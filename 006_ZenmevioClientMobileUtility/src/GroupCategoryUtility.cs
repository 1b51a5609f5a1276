/*
 * Keeps one shared GroupCategory in a static property and resolves a child category id to the text
 * "parent name-child name".
 */
namespace Zenmevio.Client.Mobile.Utility
{
	/// <summary>
	/// Summary description for GroupCategoryUtility.
	/// </summary>
	public class GroupCategoryUtility
	{
		private static GroupCategory _groupCategory;

		public GroupCategoryUtility()
		{
		}

		public static GroupCategory GroupCategoryInfo
		{
			get
			{
				return _groupCategory;
			}
			set
			{
				_groupCategory = value;
			}
		}

		/// <summary>
		/// Returns "" when no data is set, the dictionary is empty or no id matches. The first
		/// match in enumeration order wins, so a parent "A" with child id "7" named "B" gives
		/// "A-B".
		/// </summary>
		public static string GetGroupCategoryByID(string sid)
		{
			if (_groupCategory == null || _groupCategory.Categorys.Count == 0)
				return "";

			System.Collections.ArrayList cats;
			// Locks the dictionary itself, which only excludes writers that lock the same object.
			lock (_groupCategory.Categorys)
			{
				System.Collections.IDictionaryEnumerator etor = _groupCategory.Categorys.GetEnumerator();
				while (etor.MoveNext())
				{
					cats = (System.Collections.ArrayList)etor.Value;
					int catCount = cats.Count;
					for (int i = 0; i < catCount; i++)
					{

						if (((GroupCategory.Category)cats[i]).Id == sid)
						{
							string p_Category = string.Format("{0}-{1}",
								((GroupCategory.Category)etor.Key).Name,
								((GroupCategory.Category)cats[i]).Name);
							return p_Category;
						}

 
					}
				}
			}
			return "";

		}
	}
}
