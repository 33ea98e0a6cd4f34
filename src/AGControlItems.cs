using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DORLERO
{
	// Generation list of the project, a table or a chart (built by AGP.BuildGenerateList)
	[DefaultMember("Item")]
	public class AGControlItems
	{
		private List<AGControlItem> _Items = new List<AGControlItem>();

		public bool Add(string ItemId, string ItemName, bool JobType, string Remark)
		{
			if (ItemExist(ItemId))
				return false;
			AGControlItem item = new AGControlItem();
			item.ItemId = ItemId ?? string.Empty;
			item.ItemName = ItemName ?? string.Empty;
			item.ItemGen = JobType;
			item.ItemRemark = Remark ?? string.Empty;
			_Items.Add(item);
			return true;
		}

		public void Clear()
		{
			_Items.Clear();
		}

		public int Count()
		{
			return _Items.Count;
		}

		public bool ItemExist(string Index)
		{
			return _Items.Exists(i => i.ItemId == Index);
		}

		public AGControlItem Item(string Index) // Get item by ID
		{
			return _Items.Find(i => i.ItemId == Index);
		}

		public AGControlItem Item(int Index) // Get item by position (1-based)
		{
			if (Index >= 1 && Index <= _Items.Count)
				return _Items.ElementAt(Index - 1);
			else
				return null;
		}
	}
}
